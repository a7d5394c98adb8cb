// Plain stand-in for Autodesk's RevitInteropBridge, which drives the RCE and Inventor's AnyCAD import.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Inventor;
using RceBrokerUtils;

namespace RvtIOP
{
    public class ImportedDocument
    {
        public string FullFileName;
        public bool IntoExisting;

        public override string ToString() => FullFileName + (IntoExisting ? " (into existing document)" : "");
    }

    public static class RvtTransHelpers
    {
        private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private static string transUtilsClsid;
        private static object fdxTransUtils;

        public static void CreateTransUtilsSupportObject(string clsid) => transUtilsClsid = clsid;
        public static void CreateFDXTransUtilsSupportObject() => fdxTransUtils = new object();

        public static void DeleteTransUtilsSupportObject()
        {
            transUtilsClsid = null;
            fdxTransUtils = null;
        }

        public static void LaunchAnyCADCommand(string fileName, NameValueMap options, int type, ref object targetObject, bool openIntoExisting)
        {
            if (transUtilsClsid == null || fdxTransUtils == null)
                throw new InvalidOperationException("The translator support objects are not created");
            var head = new byte[8];
            if (File.Exists(fileName))
                using (var stream = File.OpenRead(fileName))
                    stream.Read(head, 0, head.Length);
            if (!head.SequenceEqual(CompoundFileSignature))
                throw new RceBrokerException("Not a Revit file: " + fileName);
            targetObject = new ImportedDocument { FullFileName = Path.GetFullPath(fileName), IntoExisting = openIntoExisting };
        }

        public static byte[] GetThumbnail(string fileName)
        {
            var bytes = File.Exists(fileName) ? File.ReadAllBytes(fileName) : new byte[0];
            for (int start = 0; start + 8 <= bytes.Length; start++)
            {
                if (!new ArraySegment<byte>(bytes, start, 8).SequenceEqual(PngSignature))
                    continue;
                for (long chunk = start + 8; chunk + 12 <= bytes.Length;)
                {
                    long length = (uint)(bytes[chunk] << 24 | bytes[chunk + 1] << 16 | bytes[chunk + 2] << 8 | bytes[chunk + 3]);
                    string chunkType = Encoding.ASCII.GetString(bytes, (int)chunk + 4, 4);
                    chunk += 12 + length;
                    if (chunkType == "IEND" && chunk <= bytes.Length)
                        return new ArraySegment<byte>(bytes, start, (int)chunk - start).ToArray();
                }
            }
            return null;
        }
    }
}
