// Stand-in for UniRx: Unit, the value of a stream whose events carry no data (for example
// FixedUpdateAsObservable). UniRx's own type, so no System.Reactive type shows to the game.
using System;

namespace UniRx
{
	[Serializable]
	public struct Unit : IEquatable<Unit>
	{
		public static Unit Default { get { return default(Unit); } }

		public bool Equals(Unit other)
		{
			return true;
		}

		public override bool Equals(object obj)
		{
			return obj is Unit;
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override string ToString()
		{
			return "()";
		}
	}
}
