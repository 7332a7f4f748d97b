/*
 * A small value type that wraps an integer notification id, with four predefined ids numbered 1 to
 * 4 for the default slot and each notification purpose. Equality, hashing and the operators
 * compare only the integer. Two instances built from the same number are therefore
 * interchangeable, including as dictionary keys.
 */
using System;

namespace Assets.Code.Init.LocalNotification {
  public struct LocalNotificationId : IEquatable<LocalNotificationId> {
    public static readonly LocalNotificationId DEFAULT = new LocalNotificationId(1);
    public static readonly LocalNotificationId DAILY_REWARD = new LocalNotificationId(2);
    public static readonly LocalNotificationId WORLD_UNLOCK = new LocalNotificationId(3);
    public static readonly LocalNotificationId CAR_UNLOCK = new LocalNotificationId(4);

    public readonly int id;

    public LocalNotificationId(int id) {
      this.id = id;
    }

    public bool Equals(LocalNotificationId other) {
      return id == other.id;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is LocalNotificationId && Equals((LocalNotificationId) obj);
    }

    /// <summary>
    /// The id itself is the hash, so equal ids always give equal hashes.
    /// </summary>
    public override int GetHashCode() {
      return id;
    }

    public static bool operator ==(LocalNotificationId left, LocalNotificationId right) {
      return left.Equals(right);
    }

    public static bool operator !=(LocalNotificationId left, LocalNotificationId right) {
      return !left.Equals(right);
    }

    public override string ToString() => $"{nameof(LocalNotificationId)}({id})";
  }
}
