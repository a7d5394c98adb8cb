using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Inventor;
using RceBrokerUtils;
using RVTTranslator.Application;
using Xunit;

public class StandardAddInServerTests : IDisposable
{
    private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg==");
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own fresh folder under the
    /// temp path.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    private readonly Host host = new Host(1031);
    private readonly StandardAddInServer addIn = new StandardAddInServer();
    private readonly TranslationContext context = new TranslationContext { Type = IOMechanism.FileBrowse };

    public StandardAddInServerTests()
    {
        addIn.Activate(new ApplicationAddInSite(host), true);
    }

    /// <summary>
    /// One test deactivates the add-in itself, and a null InventorApplication marks that, so
    /// Deactivate is not run twice.
    /// </summary>
    public void Dispose()
    {
        if (addIn.InventorApplication != null)
            addIn.Deactivate();
    }

    /// <summary>
    /// Parts are joined in order into one file, so a test can put the signature first and other
    /// bytes after it.
    /// </summary>
    private DataMedium Write(string name, params byte[][] parts)
    {
        var path = Path.Combine(folder, name);
        File.WriteAllBytes(path, parts.SelectMany(part => part).ToArray());
        return new DataMedium { FileName = path };
    }

    [Fact]
    public void ActivateHandsTheHostLocaleAndAWaypointWriterToTheBroker()
    {
        // This is the locale given to Host in the field above.
        Assert.Equal(1031, ADPUtils.InventorLocale);
        Assert.NotNull(ADPUtils.ADPWrite);
    }

    [Fact]
    public void TheAddInHasNoOpenOptions()
    {
        Assert.False(addIn.get_HasOpenOptions(Write("house.rvt", CompoundFileSignature), context, new NameValueMap()));
    }

    [Fact]
    public void OpenGivesTheDocumentOfTheFile()
    {
        var medium = Write("house.rvt", CompoundFileSignature, new byte[64]);
        object document = null;
        addIn.Open(medium, context, new NameValueMap(), ref document);
        Assert.Equal(medium.FileName, ((RvtIOP.ImportedDocument)document).FullFileName);
        Assert.Empty(host.Messages);
    }

    [Fact]
    public void OpenLogsABrokerFailureToTheErrorManager()
    {
        // Text in place of the compound-file signature makes the broker stub reject the file.
        var medium = Write("notes.rvt", System.Text.Encoding.ASCII.GetBytes("some notes"));
        // A non-null start value shows that a failed Open leaves the target untouched.
        object document = "before";
        addIn.Open(medium, context, new NameValueMap(), ref document);
        Assert.Equal("before", document);
        var message = Assert.Single(host.Messages);
        Assert.StartsWith("RCE> ", message);
        Assert.Contains(medium.FileName, message);
    }

    [Fact]
    public void GetThumbnailGivesThePreviewTheFileHolds()
    {
        // Filler before and after the image checks that only the image, from its signature to its
        // end chunk, is returned.
        Assert.Equal(Png, addIn.GetThumbnail(Write("house.rvt", CompoundFileSignature, new byte[64], Png, new byte[16])));
    }

    [Fact]
    public void DeactivateReleasesInventorAndTheSupportObjects()
    {
        addIn.Deactivate();
        Assert.Null(addIn.InventorApplication);
        object document = null;
        // Deactivate deleted the support objects, so the helper throws InvalidOperationException,
        // which arrives wrapped in a TargetInvocationException.
        var error = Assert.Throws<TargetInvocationException>(() => addIn.Open(Write("house.rvt", CompoundFileSignature), context, new NameValueMap(), ref document));
        Assert.IsType<InvalidOperationException>(error.InnerException);
    }
}
