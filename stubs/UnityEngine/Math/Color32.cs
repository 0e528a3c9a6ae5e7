// Stand-in for UnityEngine.Color32: an RGBA colour with byte channels (0 to 255), convertible to Color.
using System.Globalization;

namespace UnityEngine
{
	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		// Each channel divided by 255: (255, 128, 0, 255) becomes (1, 0.502, 0, 1). Used when a
		// Color32 is assigned to a Graphic's color.
		public static implicit operator Color(Color32 c)
		{
			return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		}

		// Unity's format: "RGBA(253, 58, 94, 255)".
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
		}
	}
}
