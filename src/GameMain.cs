using UnityEngine;

/// <summary>
/// This is mostly a singleton, so there should only be one of these at the same time.
/// </summary>
public class GameMain : SingletonBehaviour<GameMain>
{
  /// <summary>
  /// Resuming playback is always allowed.
  /// </summary>
  public bool MayResumePlayback()
  {
    return true;
  }
}
