// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
// Archives use the stand-in's own format (BinaryWriter with type tags), not Rhino's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Rhino.Collections;

namespace Rhino.FileIO
{
    public enum BinaryArchiveMode { Read = 1, Write = 2 }

    /// <summary>Writes dictionaries to a stream.</summary>
    public class BinaryArchiveWriter
    {
        internal const byte DictionaryTag = (byte)'D';
        private readonly BinaryWriter writer;
        private readonly Action afterWrite;

        /// <summary>For the host side (e.g. a plug-in's WriteDocument): an archive over any stream.</summary>
        internal BinaryArchiveWriter(Stream stream, Action afterWrite = null)
        {
            writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true);
            this.afterWrite = afterWrite;
        }

        public void WriteDictionary(ArchivableDictionary dictionary)
        {
            writer.Write(DictionaryTag);
            (dictionary ?? new ArchivableDictionary()).Write(writer);
            writer.Flush();
            afterWrite?.Invoke();
        }
    }

    /// <summary>Reads back what a BinaryArchiveWriter wrote.</summary>
    public class BinaryArchiveReader
    {
        private readonly BinaryReader reader;

        /// <summary>For the host side (e.g. a plug-in's ReadDocument): an archive over any stream.</summary>
        internal BinaryArchiveReader(Stream stream)
        {
            reader = new BinaryReader(stream, System.Text.Encoding.UTF8, true);
        }

        /// <summary>The next dictionary, or null at the end of the data or on data this format cannot read.</summary>
        public ArchivableDictionary ReadDictionary()
        {
            try
            {
                if (reader.BaseStream.Position >= reader.BaseStream.Length) return null;
                if (reader.ReadByte() != BinaryArchiveWriter.DictionaryTag) return null;
                return ArchivableDictionary.Read(reader);
            }
            catch (Exception e) when (e is EndOfStreamException || e is InvalidDataException || e is IOException || e is ArgumentException)
            {
                return null;
            }
        }
    }

    /// <summary>A file holding archived dictionaries (e.g. robot and tool files).</summary>
    public class BinaryArchiveFile : IDisposable
    {
        private const string Magic = "RhinoCommon stand-in archive 1";
        private readonly string fileName;
        private readonly BinaryArchiveMode mode;
        private MemoryStream buffer;

        public BinaryArchiveFile(string filename, BinaryArchiveMode mode)
        {
            fileName = filename;
            this.mode = mode;
        }

        public BinaryArchiveReader Reader { get; private set; }
        public BinaryArchiveWriter Writer { get; private set; }

        /// <summary>Read: loads the file. Write: starts a new file (each written dictionary is saved at once).</summary>
        public bool Open()
        {
            try
            {
                if (mode == BinaryArchiveMode.Read)
                {
                    buffer = new MemoryStream(File.ReadAllBytes(fileName));
                    var br = new BinaryReader(buffer, System.Text.Encoding.UTF8, true);
                    if (br.ReadString() != Magic) { buffer = null; return false; }
                    Reader = new BinaryArchiveReader(buffer);
                    return true;
                }
                if (mode == BinaryArchiveMode.Write)
                {
                    buffer = new MemoryStream();
                    new BinaryWriter(buffer, System.Text.Encoding.UTF8, true).Write(Magic);
                    Writer = new BinaryArchiveWriter(buffer, Save);
                    Save();
                    return true;
                }
                return false;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                buffer = null;
                return false;
            }
        }

        private void Save() => File.WriteAllBytes(fileName, buffer.ToArray());

        public void Close()
        {
            if (buffer != null && mode == BinaryArchiveMode.Write) Save();
            buffer = null;
            Reader = null;
            Writer = null;
        }

        public void Dispose() => Close();
    }

    /// <summary>A .3dm file as far as the plug-in reads it: the plug-ins' stored document data.</summary>
    public class File3dm
    {
        private const string Magic = "RhinoCommon stand-in 3dm 1";

        private File3dm(File3dmPlugInDataTable data) { PlugInData = data; }

        public File3dmPlugInDataTable PlugInData { get; }

        /// <summary>The file's contents, or null when it is missing or not in this stand-in's format.</summary>
        public static File3dm Read(string path)
        {
            try
            {
                using (var r = new BinaryReader(File.OpenRead(path)))
                {
                    if (r.ReadString() != Magic) return null;
                    var table = new File3dmPlugInDataTable();
                    int n = r.ReadInt32();
                    for (int k = 0; k < n; k++)
                    {
                        var id = new Guid(r.ReadBytes(16));
                        var data = r.ReadBytes(r.ReadInt32());
                        table.Items.Add(new File3dmPlugInData(id, data));
                    }
                    return new File3dm(table);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return null;
            }
        }
    }

    /// <summary>One plug-in's data in a .3dm file.</summary>
    public class File3dmPlugInData
    {
        internal File3dmPlugInData(Guid plugInId, byte[] data) { PlugInId = plugInId; Data = data; }

        public Guid PlugInId { get; }

        /// <summary>The bytes the plug-in's WriteDocument produced.</summary>
        internal byte[] Data { get; }

        /// <summary>An archive reader over the data, as handed to the plug-in's ReadDocument.</summary>
        public BinaryArchiveReader CreateReader() => new BinaryArchiveReader(new MemoryStream(Data, false));
    }

    public class File3dmPlugInDataTable : IEnumerable<File3dmPlugInData>
    {
        internal readonly List<File3dmPlugInData> Items = new List<File3dmPlugInData>();

        internal File3dmPlugInDataTable() { }

        public int Count => Items.Count;

        public IEnumerator<File3dmPlugInData> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
