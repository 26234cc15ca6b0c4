/*
 * Contract for an open file handle: reads byte blocks until EOF, writes from a stream or from
 * numbered chunks, and reports progress through an event and LastStatus.
 */
using System;
using System.IO;
using static DordaTec.Common.FileStore.FileHelper;

namespace DordaTec.Common.FileStore
{
    public interface IDRWebFile : IDisposable
    {
        byte[] Read(int BytesToRead);

        bool EOF();

        bool Write(Stream SourceStream);

        event FileProgress OnProgress;

        FileStatus LastStatus { get; }

        bool Open(string FileName, FileOpenMode OpenMode);

        int WrittenBytes { get; }

        int BufferSize { get; set; }

        Stream ReadStream { get; }

        void AddChunk(byte[] data, int chunkID, bool isLastChunk);
    }
}
