using System.Text;

namespace StringBufferTemporary
{
	/// <summary>
	/// 使い回しの文字列バッファ（StringBuilderのラッパー）
	/// small / medium / large を取り出すたびに中身は空になり、+ で後ろに足していく
	/// </summary>
	public class Sbt
	{
		private static readonly Sbt m_Small = new Sbt(64);
		private static readonly Sbt m_Medium = new Sbt(256);
		private static readonly Sbt m_Large = new Sbt(4096);

		private readonly StringBuilder m_Builder;

		private Sbt(int _Capacity)
		{
			m_Builder = new StringBuilder(_Capacity);
		}

		public static Sbt small { get { return m_Small.Clear(); } }
		public static Sbt medium { get { return m_Medium.Clear(); } }
		public static Sbt large { get { return m_Large.Clear(); } }

		public int Length { get { return m_Builder.Length; } }

		public Sbt Add(string _Value)
		{
			m_Builder.Append(_Value);
			return this;
		}

		public Sbt Remove(int _StartIndex, int _Length)
		{
			m_Builder.Remove(_StartIndex, _Length);
			return this;
		}

		private Sbt Clear()
		{
			m_Builder.Length = 0;
			return this;
		}

		public static Sbt operator +(Sbt _Sbt, string _Value)
		{
			return _Sbt.Add(_Value);
		}

		public static Sbt operator +(Sbt _Sbt, int _Value)
		{
			_Sbt.m_Builder.Append(_Value);
			return _Sbt;
		}

		public static Sbt operator +(Sbt _Sbt, object _Value)
		{
			_Sbt.m_Builder.Append(_Value);
			return _Sbt;
		}

		public static implicit operator string(Sbt _Sbt)
		{
			return _Sbt.ToString();
		}

		public override string ToString()
		{
			return m_Builder.ToString();
		}
	}
}
