/// <summary>
/// Values are set explicitly from 0 to 4; only RESULT_OK means success, and every other value names
/// a failure reason.
/// </summary>
public enum InstagramPostResult {
	/// <summary>
	/// Constant value that tells that operation was performed correctly
	/// </summary>
	RESULT_OK = 0,
	/// <summary>
	/// Constant value that tells that operation failed because Instagram application
	/// is not installed on phone.
	/// </summary>
	NO_APPLICATION_INSTALLED = 1,
	/// <summary>
	/// Constant value that tells that operation failed because user cancelled
	/// publishing operation (when he pressed back button on his phone to hide app selection window)
	/// </summary>
	USER_CANCELLED = 2,
	/// <summary>
	/// Constant value that tells that operation failed because player's Android version is lower
	/// than required for Instagram to perform while saving to gallery (which is normal for Unity off course).
	/// Version requirement: JELLY BEAN (jdk 16) 
	/// </summary>
	SYSTEM_VERSION_ERROR = 3,
	/// <summary>
	/// Constant value that tells that operation failed because of internal exception in native plugin. Check log
	/// for specific exception message. 
	/// </summary>
	INTERNAL_EXCEPTION = 4
}
