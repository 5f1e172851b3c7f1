/*
 * Declares PrivilegeEpisodeAdapter, adding nothing to the inherited EpisodeListAdapter.
 */
using AssemblyCSharp;
using UnityEngine;
using UnityEngine.Events;

public class PrivilegeEpisodeAdapter : EpisodeListAdapter {
}
