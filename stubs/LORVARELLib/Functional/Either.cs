// Stand-in for com.beltelor.LORVARELLib.Functional: Either<L,R> and its builders.
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public struct Either<L, R> : IEquatable<Either<L, R>> {
    readonly L left;
    readonly R right;
    public readonly bool isLeft;

    public Either(L left) { this.left = left; right = default(R); isLeft = true; }
    public Either(R right) { left = default(L); this.right = right; isLeft = false; }

    public static Either<L, R> Left(L l) => new Either<L, R>(l);
    public static Either<L, R> Right(R r) => new Either<L, R>(r);

    public bool isRight => !isLeft;
    public Option<L> leftValue => isLeft ? F.some(left) : Option<L>.None;
    public Option<R> rightValue => isLeft ? Option<R>.None : F.some(right);
    public L __unsafeGetLeft => left;
    public R __unsafeGetRight => right;
    public L leftOrThrow { get { if (isLeft) return left; throw new InvalidOperationException($"Either is Right({right})"); } }
    public R rightOrThrow { get { if (!isLeft) return right; throw new InvalidOperationException($"Either is Left({left})"); } }

    public B fold<B>(Fn<L, B> onLeft, Fn<R, B> onRight) => isLeft ? onLeft(left) : onRight(right);
    public void voidFold(Act<L> onLeft, Act<R> onRight) { if (isLeft) onLeft(left); else onRight(right); }
    public Either<L1, R1> map<L1, R1>(Fn<L, L1> onLeft, Fn<R, R1> onRight) =>
      isLeft ? new Either<L1, R1>(onLeft(left)) : new Either<L1, R1>(onRight(right));
    internal Either<L, R1> mapRight<R1>(Fn<R, R1> f) => isLeft ? new Either<L, R1>(left) : new Either<L, R1>(f(right));
    internal Either<L, R1> flatMapRight<R1>(Fn<R, Either<L, R1>> f) => isLeft ? new Either<L, R1>(left) : f(right);

    public bool Equals(Either<L, R> o) =>
      isLeft == o.isLeft && (isLeft ? EqualityComparer<L>.Default.Equals(left, o.left) : EqualityComparer<R>.Default.Equals(right, o.right));
    public override bool Equals(object o) => o is Either<L, R> && Equals((Either<L, R>) o);
    public override int GetHashCode() => isLeft ? EqualityComparer<L>.Default.GetHashCode(left) : ~EqualityComparer<R>.Default.GetHashCode(right);
    public override string ToString() => isLeft ? $"Left({left})" : $"Right({right})";
  }

  public static class EitherExts {
    public static Either<L, R> flatten<L, R>(this Either<L, Either<L, R>> e) =>
      e.isLeft ? new Either<L, R>(e.__unsafeGetLeft) : e.__unsafeGetRight;
  }

  public static class EitherBuilderExts {
    public struct LeftBuilder<L> {
      public readonly L value;
      public LeftBuilder(L value) { this.value = value; }
      public Either<L, R> r<R>() => new Either<L, R>(value);
    }

    public struct RightBuilder<R> {
      public readonly R value;
      public RightBuilder(R value) { this.value = value; }
      public Either<L, R> l<L>() => new Either<L, R>(value);
    }

    public static LeftBuilder<L> left<L>(L value) => new LeftBuilder<L>(value);
    public static RightBuilder<R> right<R>(R value) => new RightBuilder<R>(value);
  }
}
