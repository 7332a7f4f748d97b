// Stand-in for com.beltelor.LORVARELLib.Data: small value types (Ref, Percentage, Size, Url, Age, Gender, ScreenPosition).
using System;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  public interface Ref<A> {
    A value { get; set; }
  }

  public class SimpleRef<A> : Ref<A> {
    public A value { get; set; }
    public SimpleRef(A value) { this.value = value; }
    public override string ToString() => $"Ref({value})";
  }

  public static class Ref {
    public static Ref<A> a<A>(A value) => new SimpleRef<A>(value);
  }

  [Serializable]
  public struct Percentage {
    public readonly float value;
    public Percentage(float value) { this.value = Mathf.Clamp01(value); }
    public override string ToString() => $"{value * 100}%";
  }

  public struct Size : IEquatable<Size> {
    public readonly int width, height;
    public Size(int width, int height) { this.width = width; this.height = height; }
    public bool Equals(Size o) => width == o.width && height == o.height;
    public override bool Equals(object o) => o is Size && Equals((Size) o);
    public override int GetHashCode() => width * 31 + height;
    public override string ToString() => $"{width}x{height}";
  }

  public struct Url : IEquatable<Url> {
    public readonly string url;
    public Url(string url) { this.url = url; }
    public static Url operator +(Url a, Url b) => new Url(a.url + b.url);
    public static implicit operator string(Url u) => u.url;
    public bool Equals(Url o) => url == o.url;
    public override bool Equals(object o) => o is Url && Equals((Url) o);
    public override int GetHashCode() => url?.GetHashCode() ?? 0;
    public override string ToString() => url;
  }

  public struct Age : IEquatable<Age> {
    public static readonly Age age13 = new Age(13);
    public readonly uint value;
    public Age(int value) { this.value = (uint) Math.Max(0, value); }

    public static Either<string, Age> calculate(DateTime dateOfBirth, DateTime now) {
      if (dateOfBirth > now) return new Either<string, Age>($"Date of birth {dateOfBirth} is after {now}");
      var years = now.Year - dateOfBirth.Year;
      if (now < dateOfBirth.AddYears(years)) years--;
      return new Either<string, Age>(new Age(years));
    }

    public static bool operator >=(Age a, Age b) => a.value >= b.value;
    public static bool operator <=(Age a, Age b) => a.value <= b.value;
    public bool Equals(Age o) => value == o.value;
    public override bool Equals(object o) => o is Age && Equals((Age) o);
    public override int GetHashCode() => (int) value;
    public override string ToString() => $"Age({value})";
  }

  public enum Gender : byte { Male = 0, Female = 1 }

  public static class Gender_ {
    public static readonly Str<Gender> str = new Str.LambdaStr<Gender>(g => g == Gender.Male ? "male" : "female");
    public static readonly ISerializedRW<Gender> serializedRW = SerializedRW.map(
      SerializedRW.integer,
      i => i == (int) Gender.Male || i == (int) Gender.Female ? F.some((Gender) i) : Option<Gender>.None,
      g => (int) g
    );
  }

  [Serializable]
  public struct ScreenPosition : IEquatable<ScreenPosition> {
    public readonly Vector2 position;
    public ScreenPosition(Vector2 position) { this.position = position; }
    public bool Equals(ScreenPosition o) => position == o.position;
    public override bool Equals(object o) => o is ScreenPosition && Equals((ScreenPosition) o);
    public override int GetHashCode() => position.GetHashCode();
    public override string ToString() => $"ScreenPosition({position})";
  }
}
