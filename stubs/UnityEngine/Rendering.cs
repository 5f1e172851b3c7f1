// Stand-in for Unity's Canvas, Camera and the old Profiler (engine not available here): nothing is drawn;
// they hold the values the scripts set, and the Profiler reads .NET's memory counters.
using System;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public static void ForceUpdateCanvases() { }
	}

	public sealed class Camera : Behaviour
	{
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
	}

	public static class Profiler
	{
		public static uint GetMonoUsedSize() => (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue);
		public static uint GetMonoHeapSize() => (uint)Math.Min(GC.GetGCMemoryInfo().HeapSizeBytes, uint.MaxValue);
		public static uint GetTotalAllocatedMemory() => (uint)Math.Min(GC.GetTotalAllocatedBytes(), uint.MaxValue);
		public static uint GetTotalReservedMemory() => (uint)Math.Min(Environment.WorkingSet, uint.MaxValue);
	}
}
