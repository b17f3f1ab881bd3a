/*
 * Holds the per-transfer I/O switches as plain public fields: async reads and writes, read and
 * write caching, immediate flushing, buffer size, read and write hashing, and the hash algorithm.
 * The nine-argument constructor sets everything except WriteFiles and WriteFileAttributes, which
 * keep their default of true. The longer constructor chains to it and then overrides those two.
 */
using Indexing.Entities;

namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
  public class FileIOParameters
  {
    public bool UseAsyncIORead;
    public bool UseAsyncIOWrite;
    public bool UseReadCache;
    public bool UseWriteCache;
    public bool UseReadHashing;
    public bool UseWriteHashing;
    public bool FlushImmediately;
    /// <summary>
    /// Stored exactly as given; no range or positive-value check is done here.
    /// </summary>
    public int BufferSize;
    public HashTypeEnum HashType;
    public bool WriteFiles = true;
    public bool WriteFileAttributes = true;

    public FileIOParameters(bool useAsyncIORead, bool useAsyncIOWrite, bool useReadCache, bool useWriteCache, bool flushImmediately, int bufferSize, bool useReadHashing, bool useWriteHashing, HashTypeEnum hashType)
    {
      this.UseAsyncIORead = useAsyncIORead;
      this.UseAsyncIOWrite = useAsyncIOWrite;
      this.UseReadCache = useReadCache;
      this.UseWriteCache = useWriteCache;
      this.FlushImmediately = flushImmediately;
      this.BufferSize = bufferSize;
      this.UseReadHashing = useReadHashing;
      this.UseWriteHashing = useWriteHashing;
      this.HashType = hashType;
    }

    public FileIOParameters(bool useAsyncIORead, bool useAsyncIOWrite, bool useReadCache, bool useWriteCache, bool flushImmediately, int bufferSize, bool useReadHashing, bool useWriteHashing, HashTypeEnum hashType, bool writeFiles, bool writeFileAttributes)
      : this(useAsyncIORead, useAsyncIOWrite, useReadCache, useWriteCache, flushImmediately, bufferSize, useReadHashing, useWriteHashing, hashType)
    {
      this.WriteFiles = writeFiles;
      this.WriteFileAttributes = writeFileAttributes;
    }
  }
}
