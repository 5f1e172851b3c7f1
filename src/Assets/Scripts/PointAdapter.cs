/*
 * Declares an empty PointAdapter class with only a parameterless constructor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AssemblyCSharp
{
    public class PointAdapter
    {
		public PointAdapter ()
		{
		}
	}
}
