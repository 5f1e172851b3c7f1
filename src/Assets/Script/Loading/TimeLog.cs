/*
 * Stores a label and the starting Time.time for a timed span and can be used in a using block; all
 * instances share one m_AllTimeLog buffer.
 */
using UnityEngine;
using System;

class TimeLog : IDisposable
{
	private float m_ElapsedTime = 0.0f;
	private string m_TimeName = string.Empty;

	private static StringBufferTemporary.Sbt m_AllTimeLog = StringBufferTemporary.Sbt.large;

	private bool m_AllOutput = false;

	public TimeLog( string _TimeName, bool _AllOutput = false )
	{
		m_TimeName = _TimeName;
		m_ElapsedTime = Time.time;
		m_AllOutput = _AllOutput;
	}

	public virtual void Dispose()
	{
	}
}
