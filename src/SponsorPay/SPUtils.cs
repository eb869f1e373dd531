/*
 * Logs a two-line warning that the plugin is unavailable, naming the method that called
 * printWarningMessage.
 */
using UnityEngine;
using System.Diagnostics;

namespace SponsorPay
{
	public class SPUtils {

		public static void printWarningMessage() {
			UnityEngine.Debug.Log("WARNING: SponsorPay plugin is not available on this platform.");
			UnityEngine.Debug.Log("WARNING: the \"" + GetMethodName() + "\" method does not do anything");
		}

		private static string GetMethodName() {
			StackTrace stackTrace = new StackTrace();
			// Frame 0 is GetMethodName, frame 1 is printWarningMessage, and frame 2 is its caller.
			StackFrame stackFrame = stackTrace.GetFrame(2);
			return stackFrame.GetMethod().Name;
		}
	}
}
