using System.Collections.Generic;
using System.Text;

namespace StringBufferTemporary
{
	/// <summary>
	/// 使い回しの文字列バッファ（StringBuilderのラッパー）
	/// small / medium / large を取り出すたびに空いているバッファを空にして渡し、+ で後ろに足していく
	/// string にした時にバッファは空きに戻る（使用中のバッファを入れ子の呼び出しが消さないように）
	/// </summary>
	public class Sbt
	{
		private static readonly Stack<Sbt>[] m_Frees = { new Stack<Sbt>(), new Stack<Sbt>(), new Stack<Sbt>() };

		private readonly StringBuilder m_Builder;
		private readonly int m_Size;
		private bool m_IsFree;

		private Sbt(int _Size)
		{
			m_Size = _Size;
			m_Builder = new StringBuilder(64 << (_Size * 2));
		}

		public static Sbt small { get { return Take(0); } }
		public static Sbt medium { get { return Take(1); } }
		public static Sbt large { get { return Take(2); } }

		private static Sbt Take(int _Size)
		{
			Sbt _Sbt = m_Frees[_Size].Count > 0 ? m_Frees[_Size].Pop() : new Sbt(_Size);
			_Sbt.m_IsFree = false;
			_Sbt.m_Builder.Length = 0;
			return _Sbt;
		}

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

		public static Sbt operator +(Sbt _Sbt, string _Value)
		{
			return _Sbt.Add(_Value);
		}

		public static Sbt operator +(Sbt _Sbt, object _Value)
		{
			_Sbt.m_Builder.Append(_Value);
			return _Sbt;
		}

		public static implicit operator string(Sbt _Sbt)
		{
			if (!_Sbt.m_IsFree)
			{
				_Sbt.m_IsFree = true;
				m_Frees[_Sbt.m_Size].Push(_Sbt);
			}
			return _Sbt.ToString();
		}

		public override string ToString()
		{
			return m_Builder.ToString();
		}
	}
}
