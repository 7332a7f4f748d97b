// Stand-in for com.beltelor.LORVARELLib.caching: named blobs kept as files under Application.persistentDataPath.
using System;
using System.IO;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.caching {
  public interface ICachedBlob {
    Try<Unit> clear();
  }

  public interface ICachedBlob<A> : ICachedBlob {
    bool cached { get; }
    Option<Try<A>> read();
    Try<Unit> store(A data);
  }

  public interface ICache<A> {
    ICachedBlob<A> blobFor(string name);
  }

  public static class PersistentDataCache {
    public static readonly Option<ICache<byte[]>> instance = F.some<ICache<byte[]>>(new FileCache("cache"));

    class FileCache : ICache<byte[]> {
      readonly string dir;
      public FileCache(string dir) { this.dir = dir; }
      public ICachedBlob<byte[]> blobFor(string name) => new FileBlob(Path.Combine(Application.persistentDataPath, dir, name));
    }

    class FileBlob : ICachedBlob<byte[]> {
      readonly string path;
      public FileBlob(string path) { this.path = path; }

      public bool cached => File.Exists(path);

      public Option<Try<byte[]>> read() {
        if (!cached) return Option<Try<byte[]>>.None;
        try { return F.some(new Try<byte[]>(File.ReadAllBytes(path))); }
        catch (Exception e) { return F.some(new Try<byte[]>(e)); }
      }

      public Try<Unit> store(byte[] data) => F.doTry(() => {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
      });

      public Try<Unit> clear() => F.doTry(() => File.Delete(path));

      public override string ToString() => path;
    }
  }
}
