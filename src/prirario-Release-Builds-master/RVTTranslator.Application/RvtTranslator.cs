using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using Microsoft.Win32;
using System.Collections.Generic;
using Inventor;
using System.Windows.Threading;
using System.Runtime.InteropServices.ComTypes;
using RceBrokerUtils;
using Assembly = System.Reflection.Assembly;
using Type = System.Type;

namespace RVTTranslator.Application
{
    /// <summary>
    /// This value must stay equal to CLSID below; CLSID is passed to the translator helpers when
    /// the add-in activates.
    /// </summary>
    [Guid("2058ef4f-37a3-4b57-a322-b4e79e7d53e4")]
    public class StandardAddInServer : Inventor.TranslatorAddInServer
    {
        public const string CLSID = "2058ef4f-37a3-4b57-a322-b4e79e7d53e4";
        public Inventor.InventorServer InventorApplication;
        private Inventor.Application ThisApplication = null;

        public object Automation          // This is the object that is returned in Inventor.TranslatorAddIn.Automation
        {
            get { return null; }
        }

        public void Activate(ApplicationAddInSite addInSiteObject, bool firstTime)
        {
            // InventorServer may be null, so the add-in falls back to casting Application. If
            // neither cast works, ThisApplication stays null and no waypoint writer is installed.
            InventorApplication = addInSiteObject.InventorServer ?? (addInSiteObject.Application as Inventor.InventorServer);
            ThisApplication = InventorApplication as Inventor.Application;
            if (ThisApplication != null)
            {
                ADPUtils.ADPWrite = WriteWaypoint;
                ADPUtils.InventorLocale = InventorApplication.Locale;
            }

            // Create objects used to launch AnyCAD translator
            CallRvtTransHelpers("CreateTransUtilsSupportObject", new object[] { CLSID});
            CallRvtTransHelpers("CreateFDXTransUtilsSupportObject", null);
        }

        /// <summary>
        /// Replaces each of " &amp; ' &lt; &gt; with '_' so a value cannot end the single-quoted
        /// attribute or start markup. Null gives an empty string. For example, "a&lt;b&amp;c"
        /// becomes "a_b_c".
        /// </summary>
        private static string ToXmlAttValue(string str)
        {
            if (str == null)
            {
                return string.Empty;
            }

            char[] chars = str.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if ((chars[i] == '\"') || (chars[i] == '&') || (chars[i] == '\'') || (chars[i] == '<') ||
                    (chars[i] == '>'))
                {
                    chars[i] = '_';
                }
            }

            return new string(chars);
        }

        private void WriteCIPWaypoint(string wayPoint, string subType, Dictionary<string, string> attributes)
        {
            StringBuilder adpEntry = new StringBuilder();
            adpEntry.Append("<CIPWaypoint type =" + "\'" + ToXmlAttValue(wayPoint) + "\'");
            if (subType != null)
            {
                adpEntry.Append(" " + "subtype" + "=" + "\'" + ToXmlAttValue(subType) + "\'");
            }
            if (attributes != null)
            {
                foreach (var kvPair in attributes)
                {
                    adpEntry.Append(" " + kvPair.Key + "=" + "\'" + ToXmlAttValue(kvPair.Value) + "\'");
                }
            }
            adpEntry.Append(" />");
            ThisApplication.WriteCIPWaypoint(adpEntry.ToString());
        }

        /// <summary>
        /// This captures the dispatcher of the thread that built the add-in, and WriteWaypoint
        /// posts every write back to it.
        /// </summary>
        private readonly Dispatcher _onPrimary = Dispatcher.CurrentDispatcher;

        private void WriteWaypoint(string wayPoint, string subType, Dictionary<string, string> attributes)
        {
            if (ThisApplication != null)
            {
                // BeginInvoke returns at once, so the write runs later. The lambda holds the same
                // attributes dictionary, so changes made before it runs show up in the entry.
                _onPrimary.BeginInvoke(new Action(() => WriteCIPWaypoint(wayPoint, subType, attributes)));
            }
        }

        public void Deactivate()
        {
            // Release objects used to launch AnyCAD translator
            CallRvtTransHelpers("DeleteTransUtilsSupportObject", null);

            // Shut down the Revit Conversion Engine
            RceBrokerUtils.RceBroker.Shutdown(false);
            RceBrokerUtils.RceBroker.UnlockExecutable();

            // Release the COM reference before clearing the field. The forced finalize and collect
            // then free any remaining wrappers.
            Marshal.ReleaseComObject(InventorApplication);
            InventorApplication = null;

            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public void ExecuteCommand(int commandId)
        {
            // This is also unused in this case because this add-in doesn't have a UI.
        }

        /// <summary>
        /// Returning false means Inventor never asks to show an open options dialog.
        /// </summary>
        public bool get_HasOpenOptions(DataMedium sourceData, TranslationContext context, NameValueMap defaultOptions)        // This add-in doesn't have an open options.
        {
            return false;
        }

        public void ShowOpenOptions(DataMedium sourceData, TranslationContext context, NameValueMap chosenOptions)
        {
            // This would be called if the user wants to see the application's UI for the open options, but
            // because this add-in doesn't have any options, there isn't anything to do here.
        }

        private Assembly _RevitInteropBridgeAssembly;

        private Assembly RevitInteropBridgeAssembly
        {
            get
            {
                if (_RevitInteropBridgeAssembly == null)
                {
                    // .NET Framework runtimes report a description containing "Framework" and load
                    // RevitInteropBridge48. Other runtimes load RevitInteropBridge. The assembly
                    // is loaded once and cached.
                    var dllName = RuntimeInformation.FrameworkDescription.Contains("Framework")
                        ? "RevitInteropBridge48"
                        : "RevitInteropBridge";
                    _RevitInteropBridgeAssembly = Assembly.Load(dllName);
                }

                return _RevitInteropBridgeAssembly;
            }
        }

        /// <summary>
        /// This calls a public static method by name. A missing method makes GetMethod return null,
        /// which fails at Invoke. Exceptions from the target arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        private object CallRvtTransHelpers(string methodName, object[] parameters)
        {
            var ty = RevitInteropBridgeAssembly.GetType("RvtIOP.RvtTransHelpers");
            var methodInfo = ty.GetMethod(methodName);
            return methodInfo.Invoke(null, parameters);
        }

        public void Open(DataMedium sourceData, TranslationContext context,
            NameValueMap options, ref object targetObject)
        {
            try
            {
                // Invoke writes by-ref arguments back into this array. That is why index 3 is read
                // after the call. The last element tells whether the file opens into an existing
                // document.
                var values = new object[] { sourceData.FileName, options, (int)context.Type, targetObject, context.OpenIntoExisting != null };

                CallRvtTransHelpers("LaunchAnyCADCommand", values);

                targetObject = values[3];
            }
            catch (TargetInvocationException e) when (e.InnerException is RceBrokerException be)
            {
                PushBrokerException(be);
            }
        }

        private void PushBrokerException(RceBrokerException be)
        {
            var mgr = InventorApplication.ErrorManager;

            // Obtain an ErrorManager.  Then, use it to log a failure message, include the RCE error message.
            // This will transfer the logged error from the RCE into a format that local logs of File Data 
            // Exchange (FDX) add-ins can use.  The ErrorManager's AddMessage function is similar to calling
            // fprintf(stderr, "RCE> %s", message) to stderr or logging “something bad” in the Windows event
            // log.
            mgr.AddMessage("RCE> " + be.Message, true);
        }

        public object GetThumbnail(DataMedium sourceData)
        {
            return CallRvtTransHelpers("GetThumbnail", new object[] { sourceData.FileName });
        }

        public bool get_HasSaveCopyAsOptions(object sourceObject, TranslationContext context, NameValueMap defaultOptions)
        {
            return false;
        }

        public void ShowSaveCopyAsOptions(object sourceObject, TranslationContext context, NameValueMap chosenOptions)
        {
        }

        public void SaveCopyAs(object sourceObject, TranslationContext context, NameValueMap options, DataMedium targetData)
        {

        }
    }
}
