// Stands in for the Fyber video-ad SDK (not the real SDK; no ads): DisplayVideoOffer shows no video
// and, on a later frame of the engine's player loop, reports the offer as a completed view.
using System;
using UnityEngine;

class FyberMobileIntegration
{
	/// <summary>Raised when a video offer has been watched to the end.</summary>
	public event EventHandler OnFyberCallback;

	private readonly ILogger logger;
	private readonly string localUid;

	public FyberMobileIntegration(ILogger logger, string localUid)
	{
		this.logger = logger;
		this.localUid = localUid;
	}

	public void DisplayVideoOffer()
	{
		if (logger != null)
			logger.Send("Fyber: video offer for " + localUid + ", no video here, the view completes on the next frame");

		var go = new GameObject("FyberVideoOffer");
		go.AddComponent<FyberVideoView>().Completed = () =>
		{
			UnityEngine.Object.Destroy(go);
			if (logger != null)
				logger.Send("Fyber: video offer completed");
			if (OnFyberCallback != null)
				OnFyberCallback(this, EventArgs.Empty);
		};
	}
}

/// <summary>Runs the completion on its first Update, which comes a frame after it is added.</summary>
class FyberVideoView : MonoBehaviour
{
	internal Action Completed;

	private void Update()
	{
		Action completed = Completed;
		Completed = null;
		if (completed != null)
			completed();
	}
}
