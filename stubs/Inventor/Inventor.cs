// Plain stand-in for Autodesk Inventor, the host that loads the add-in: only the types and members the add-in uses.
// Host is a minimal Inventor that keeps what it is sent; the site hands it out as a COM object, as Inventor does.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Inventor
{
    public interface TranslatorAddInServer
    {
        object Automation { get; }
        void Activate(ApplicationAddInSite addInSiteObject, bool firstTime);
        void Deactivate();
        void ExecuteCommand(int commandId);
        bool get_HasOpenOptions(DataMedium sourceData, TranslationContext context, NameValueMap defaultOptions);
        void ShowOpenOptions(DataMedium sourceData, TranslationContext context, NameValueMap chosenOptions);
        void Open(DataMedium sourceData, TranslationContext context, NameValueMap options, ref object targetObject);
        object GetThumbnail(DataMedium sourceData);
        bool get_HasSaveCopyAsOptions(object sourceObject, TranslationContext context, NameValueMap defaultOptions);
        void ShowSaveCopyAsOptions(object sourceObject, TranslationContext context, NameValueMap chosenOptions);
        void SaveCopyAs(object sourceObject, TranslationContext context, NameValueMap options, DataMedium targetData);
    }

    [ComImport, Guid("bdc16b66-dbbc-46f6-a23b-b96e291fe882"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface InventorServer
    {
        int Locale { get; }
        ErrorManager ErrorManager { get; }
    }

    [ComImport, Guid("f479a27d-10fe-4063-a673-91ad070b473d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Application
    {
        void WriteCIPWaypoint(string entry);
    }

    [ComImport, Guid("f0d28bf8-708b-4d30-a23a-bdd42f0391fd"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ErrorManager
    {
        void AddMessage(string message, bool isError);
    }

    [ComImport, Guid("b643626f-cbd4-4ce3-a833-0ee5ef4a6a37")]
    public class HostObject
    {
    }

    [ComVisible(true)]
    public class Host : InventorServer, Application, ErrorManager
    {
        public readonly List<string> Waypoints = new List<string>();
        public readonly List<string> Messages = new List<string>();

        public Host(int locale)
        {
            Locale = locale;
        }

        public int Locale { get; }
        public ErrorManager ErrorManager => this;
        public void WriteCIPWaypoint(string entry) => Waypoints.Add(entry);
        public void AddMessage(string message, bool isError) => Messages.Add(message);
    }

    public class ApplicationAddInSite
    {
        public ApplicationAddInSite(Host host)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(host);
            Application = (Application)Marshal.GetTypedObjectForIUnknown(unknown, typeof(HostObject));
            Marshal.Release(unknown);
        }

        public Application Application { get; }
        public InventorServer InventorServer { get; }
    }

    public class DataMedium
    {
        public string FileName { get; set; }
    }

    public enum IOMechanism
    {
        FileBrowse
    }

    public class TranslationContext
    {
        public IOMechanism Type { get; set; }
        public object OpenIntoExisting { get; set; }
    }

    public class NameValueMap
    {
    }
}
