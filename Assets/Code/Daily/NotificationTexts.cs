/*
 * Immutable pair of notification title and body with value equality. Two instances are equal when
 * both strings match ordinally, with nulls equal to nulls. The hash combines both string hashes by
 * multiplying by 397 and XOR, treating null as 0.
 */
using System;

namespace Assets.Code.Daily {
  public struct NotificationTexts : IEquatable<NotificationTexts> {
    public readonly string title;
    public readonly string text;

    public NotificationTexts(string title, string text) {
      this.title = title;
      this.text = text;
    }

    public bool Equals(NotificationTexts other) {
      return string.Equals(title, other.title) && string.Equals(text, other.text);
    }

    /// <summary>
    /// Boxed comparisons succeed only against another NotificationTexts, and null or other types
    /// give false.
    /// </summary>
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is NotificationTexts && Equals((NotificationTexts) obj);
    }

    public override int GetHashCode() {
      unchecked { return ((title != null ? title.GetHashCode() : 0) * 397) ^ (text != null ? text.GetHashCode() : 0); }
    }

    /// <summary>
    /// These operators delegate to Equals, so == compares contents rather than references.
    /// </summary>
    public static bool operator ==(NotificationTexts left, NotificationTexts right) { return left.Equals(right); }

    public static bool operator !=(NotificationTexts left, NotificationTexts right) { return !left.Equals(right); }

    public override string ToString() =>
    $"{nameof(NotificationTexts)}["
              + $"{nameof(this.title)}: '{this.title}', "
              + $"{nameof(this.text)}: '{this.text}'"
    + "]";
  }
}
