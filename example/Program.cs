// Does Inventor's part: loads the RVT translator add-in, activates it, opens the .rvt files named on the command line, unloads it.
using System;
using Inventor;
using RVTTranslator.Application;

static class Program
{
    static void Main(string[] files)
    {
        var host = new Host(1033);
        var addIn = new StandardAddInServer();
        addIn.Activate(new ApplicationAddInSite(host), true);
        foreach (var file in files)
        {
            var medium = new DataMedium { FileName = file };
            var context = new TranslationContext { Type = IOMechanism.FileBrowse };
            var options = new NameValueMap();
            Console.WriteLine(file + ": open options: " + addIn.get_HasOpenOptions(medium, context, options));
            // Open leaves this unchanged when the translation fails, so a failed file prints as
            // none.
            object document = null;
            addIn.Open(medium, context, options, ref document);
            var preview = addIn.GetThumbnail(medium) as byte[];
            Console.WriteLine("  document: " + (document ?? "none"));
            Console.WriteLine("  preview: " + (preview == null ? "none" : preview.Length + " bytes"));
        }
        // Failures in Open go to the host's error manager instead of throwing, so they are printed
        // here once all files are done.
        host.Messages.ForEach(message => Console.WriteLine("ErrorManager: " + message));
        addIn.Deactivate();
    }
}
