// Stand-in for com.beltelor.LORVARELLib.Data: binary serializers (ISerializedRW) and their combinators.
using System;
using System.Collections.Generic;
using System.Text;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Data {
  public class Rope<A> {
    readonly List<A> items = new List<A>();
    public Rope(IEnumerable<A> items) { this.items.AddRange(items); }
    public static Rope<A> operator +(Rope<A> a, Rope<A> b) => new Rope<A>(a.items).addAll(b.items);
    Rope<A> addAll(IEnumerable<A> more) { items.AddRange(more); return this; }
    public A[] toArray() => items.ToArray();
  }

  public struct DeserializeInfo<A> {
    public readonly A value;
    public readonly int bytesRead;
    public DeserializeInfo(A value, int bytesRead) { this.value = value; this.bytesRead = bytesRead; }
  }

  public interface ISerializedRW<A> {
    Rope<byte> serialize(A a);
    Option<DeserializeInfo<A>> deserialize(byte[] bytes, int startIndex = 0);
  }

  public static class SerializedRW {
    class Lambda<A> : ISerializedRW<A> {
      readonly Fn<A, Rope<byte>> ser;
      readonly Fn<byte[], int, Option<DeserializeInfo<A>>> deser;
      public Lambda(Fn<A, Rope<byte>> ser, Fn<byte[], int, Option<DeserializeInfo<A>>> deser) { this.ser = ser; this.deser = deser; }
      public Rope<byte> serialize(A a) => ser(a);
      public Option<DeserializeInfo<A>> deserialize(byte[] bytes, int startIndex = 0) {
        try { return deser(bytes, startIndex); }
        catch (Exception) { return Option<DeserializeInfo<A>>.None; }
      }
    }

    static Option<DeserializeInfo<A>> info<A>(A a, int read) => F.some(new DeserializeInfo<A>(a, read));

    public static readonly ISerializedRW<int> integer = new Lambda<int>(
      i => new Rope<byte>(BitConverter.GetBytes(i)),
      (bytes, idx) => info(BitConverter.ToInt32(bytes, idx), 4)
    );

    static readonly ISerializedRW<long> lng = new Lambda<long>(
      i => new Rope<byte>(BitConverter.GetBytes(i)),
      (bytes, idx) => info(BitConverter.ToInt64(bytes, idx), 8)
    );

    public static readonly ISerializedRW<string> str = new Lambda<string>(
      s => { var b = Encoding.UTF8.GetBytes(s); return integer.serialize(b.Length) + new Rope<byte>(b); },
      (bytes, idx) => {
        var len = BitConverter.ToInt32(bytes, idx);
        if (len < 0 || idx + 4 + len > bytes.Length) return Option<DeserializeInfo<string>>.None;
        return info(Encoding.UTF8.GetString(bytes, idx + 4, len), 4 + len);
      }
    );

    public static readonly ISerializedRW<DateTime> dateTime = map(lng, t => F.some(DateTime.FromBinary(t)), d => d.ToBinary());

    public static ISerializedRW<B> map<A, B>(this ISerializedRW<A> rw, Fn<A, Option<B>> deserializeMapper, Fn<B, A> serializeMapper) =>
      new Lambda<B>(
        b => rw.serialize(serializeMapper(b)),
        (bytes, idx) => rw.deserialize(bytes, idx).flatMap(i => deserializeMapper(i.value).map(b => new DeserializeInfo<B>(b, i.bytesRead)))
      );

    public static ISerializedRW<Tpl<A, B>> and<A, B>(this ISerializedRW<A> a, ISerializedRW<B> b) =>
      new Lambda<Tpl<A, B>>(
        t => a.serialize(t._1) + b.serialize(t._2),
        (bytes, idx) => a.deserialize(bytes, idx).flatMap(ia =>
          b.deserialize(bytes, idx + ia.bytesRead).map(ib => new DeserializeInfo<Tpl<A, B>>(F.t(ia.value, ib.value), ia.bytesRead + ib.bytesRead))
        )
      );

    public static ISerializedRW<Option<A>> opt<A>(ISerializedRW<A> rw) =>
      new Lambda<Option<A>>(
        o => o.fold(() => new Rope<byte>(new byte[] { 0 }), a => new Rope<byte>(new byte[] { 1 }) + rw.serialize(a)),
        (bytes, idx) => bytes[idx] == 0
          ? info(Option<A>.None, 1)
          : bytes[idx] == 1
            ? rw.deserialize(bytes, idx + 1).map(i => new DeserializeInfo<Option<A>>(F.some(i.value), i.bytesRead + 1))
            : Option<DeserializeInfo<Option<A>>>.None
      );
  }
}
