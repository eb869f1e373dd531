/*
 * At startup, plays the logo video full screen without controls, then loads build scene 1 half a
 * second later.
 */
using System.Collections;
using UnityEngine;

public class PlayVideoBehaviour : MonoBehaviour
{
  private IEnumerator Start()
  {
    Handheld.PlayFullScreenMovie("Logo_v1_video.mp4", Color.black, FullScreenMovieControlMode.Hidden);
    yield return new WaitForSeconds(0.5f);
    Application.LoadLevel(1);
  }
}
