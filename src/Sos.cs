/*
 * Sends log messages over TCP as small XML-like commands, each ending in a zero byte. Sos is a
 * static front end: SetOn starts an asynchronous connect through SosListener, and _enabled turns
 * true only once the connect callback runs, so every level method drops messages sent before then.
 * Each level method formats a plain message or a fold message (title plus body) tagged with a
 * category key, XML-escapes the text and passes the result to SosListener.WriteLine. Error, Fatal
 * and Warning also attach the caller's location from GetDebugInfo.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

internal static class Sos {
	private const string TraceKey = "TRACE";
	private const string DebugKey = "DEBUG";
	private const string InfoKey = "INFO";
	private const string WarningKey = "WARNING";
	private const string ErrorKey = "ERROR";
	private const string FatalKey = "FATAL";

	/// <summary>
	/// Placeholder {0} takes one of the category keys above and {1} takes the escaped text; the
	/// fold form adds a title, and its body starts with a tab that XmlEscape repeats after each
	/// newline.
	/// </summary>
	private const string Message = "!SOS<showMessage key='{0}'>{1}</showMessage>";
	private const string FoldMessage = "!SOS<showFoldMessage key='{0}'><title>{1}</title><message>\t{2}</message></showFoldMessage>";
	private static SosListener sos;
	private static bool _enabled;

	/// <summary>
	/// Newline followed by a tab, built once so fold message bodies keep every line indented under
	/// the leading tab.
	/// </summary>
	private static readonly string _newLineFond;

	static Sos() {
		_newLineFond = String.Format("{0}\t", Environment.NewLine);
		sos = new SosListener();
		_enabled = false;
	}

	/// <summary>
	/// Returns at once; logging starts later, on the socket callback thread, when OnConnected sets
	/// _enabled.
	/// </summary>
	public static void SetOn(string host, int port) {
		sos.Connect(host, port, OnConnected);
	}

	private static void OnConnected(object sender, EventArgs e) {
		_enabled = true;
	}

	public static void Error(string message) {
		if (!_enabled) {			
			return;
		};
		// This uses the three-argument overload, so the message becomes the fold title and the
		// caller location becomes the body.
		LogMessage(message,  GetDebugInfo(2), ErrorKey);
	}

	public static void Error(string title, string message) {
		if (!_enabled) {			
			return;
		};
		LogMessage(title, String.Format("{0}\n{1}", message, GetDebugInfo(2)), ErrorKey);
	}

	public static void Fatal(string message) {
		if (!_enabled) {			
			return;
		};
		LogMessage(message, GetDebugInfo(2), FatalKey);
	}

	public static void Fatal(string title, string message) {
		if (!_enabled) {			
			return;
		};
		LogMessage(title, String.Format("{0}\n{1}", message, GetDebugInfo(2)),  FatalKey);
	}

	public static void Warning(string message) {
		if (!_enabled) {			
			return;
		};
		LogMessage(message, GetDebugInfo(2),  WarningKey);
	}

	public static void Warning(string title, string message) {
		if (!_enabled) {			
			return;
		};
		LogMessage(title, String.Format("{0}\n{1}", message, GetDebugInfo(2)), WarningKey);
	}

	public static void Transport(string message) {
		if (!_enabled) {			
			return;
		};
		LogMessage(message, InfoKey);
	}

	public static void Transport(string title, string message) {
		if (!_enabled) {			
			return;
		};
		LogMessage(title, message, InfoKey);
	}

	public static void Debug(string message) {
		if (!_enabled) {			
			return;
		};
		LogMessage(message, DebugKey );
	}

    /// <summary>
    /// The level counts stack frames from GetDebugInfo itself: 0 is GetDebugInfo, 1 is DebugExt, 2
    /// is DebugExt's caller.
    /// </summary>
    public static void DebugExt(int level, string message)
    {
	    if (!_enabled) {			
			return;
		}
		LogMessage(message, GetDebugInfo(level), DebugKey);
    }

	public static void Debug(string title, string message) {
		if (!_enabled) {			
			return;
		};
		LogMessage(title, message, DebugKey);
	}

	public static void Trace(string message) {
		if (!_enabled) {			
			return;
		};
		LogMessage(message, TraceKey);
	}

    public static void Trace3Level(string message)
    {
	    if (!_enabled) {			
			return;
		}
		// Level 3 skips one more frame than Error or Warning, naming the caller of whoever called
		// Trace3Level.
		LogMessage(message, GetDebugInfo(3),TraceKey);
    }

	public static void Trace(string message, params object[] values) {
        if (!_enabled)
        {
            return;
        }
		// The text is formatted before escaping, so markup characters inside the values are
		// escaped too.
		LogMessage(String.Format(message, values), TraceKey);
	}

	public static void Trace(string title, string message) {
		if (!_enabled) {
			return;
		};
		LogMessage(title, message, TraceKey);
	}

	private static void LogMessage(string message, string category) {
		// LogMessage turns logging off when WriteLine returns 1.
		if (sos.WriteLine(String.Format(Message, category, XmlEscape(message))) == 1) {
			_enabled = false;
		}
	}

	private static void LogMessage(string title, string message, string category) {
		if (sos.WriteLine(String.Format(FoldMessage, category, XmlEscape(title), XmlEscape(message, true))) == 1) {
			_enabled = false;
		}
	}

	private static string XmlEscape(string message) {
		return XmlEscape(message, false);
	}

	private static string XmlEscape(string message, bool fonding) {
		var sb = ObjectPoolSB.GetObject();
		// Character code 3 is turned into a newline before escaping, so it ends up as a line break
		// in the output.
		message = message.Replace((char)03, '\n');
		try {
			foreach (var c in message) {
				switch (c) {
					case '&':
						sb.Append("&amp;");
						break;
					case '<':
						sb.Append("&lt;");
						break;
					case '>':
						sb.Append("&gt;");
						break;
					case '\"':
						sb.Append("&quot;");
						break;
					case '\'':
						sb.Append("&apos;");
						break;
					default:
						sb.Append(c);
						break;
				}
			}
			if (fonding) {
				// The replacement runs after escaping and only matches Environment.NewLine
				// exactly; for example "a" + NewLine + "b" becomes "a" + NewLine + tab + "b".
				sb.Replace(Environment.NewLine, _newLineFond);
			}
			return sb.ToString();
		} finally {
			// The pooled builder goes back even if escaping throws.
			ObjectPoolSB.Back(sb);
		}		
	}

    public static string GetDebugInfo(int level)
    {
        // With level 2 and a call from Error, frame 0 is GetDebugInfo, 1 is Error and 2 is the
        // code that called Error.
        var st = new StackFrame(level, true);
        if(st == null)
        {
            return string.Empty;
        }
        var file = st.GetFileName();
        // The file name and line number are only available when debug symbols are present;
        // otherwise only the type and method are given.
        if (file != null)
        {
            var info = new FileInfo(file);
            return string.Format("{0}.{1} ({2}, {3})", st.GetMethod().ReflectedType.FullName,
                st.GetMethod().Name, info.Name, st.GetFileLineNumber());
        }
        else
        {
            return string.Format("{0}.{1}", st.GetMethod().ReflectedType.FullName, st.GetMethod().Name);
        }
    }
}

/// <summary>
/// Owns the socket and any bytes from the last send that did not go out.
/// </summary>
internal class SosListener {
	private Socket client;
	private EventHandler onConnected;
	/// <summary>
	/// Tail of the previous message that Send did not accept; null when nothing is pending.
	/// </summary>
	private byte[] lostData;

	public SosListener() {
	}

	public void Connect(string host, int port, EventHandler onConnected) {
		this.onConnected = onConnected;
		try {
			client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

			// Exceptions from creating the socket or starting the connect are swallowed, so a bad
			// host leaves logging off.
			client.BeginConnect(host, port, ConnectCallback, client);
		} catch (Exception) {

		}
	}

	private void ConnectCallback(IAsyncResult ar) {
		Socket client = (Socket)ar.AsyncState;
		// EndConnect throws if the connection failed, so onConnected is never invoked in that
		// case, and logging stays off.
		try {
			client.EndConnect(ar);
		} catch (Exception) {
			return;
		}
		if (onConnected != null) {
			onConnected(null, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Each message is sent as its UTF-8 bytes plus a zero terminator, with any pending tail placed
	/// in front.
	/// </summary>
	public int WriteLine(string message) {   
		try {   
			int sent = 0;
			byte[] bytes = null;
			if (lostData != null) {
				byte[] msgBytes = Encoding.UTF8.GetBytes(message);
				bytes = new byte[lostData.Length + msgBytes.Length + 1];
				Array.Copy(lostData, 0, bytes, 0, lostData.Length);
				Array.Copy(msgBytes, 0, bytes, lostData.Length, msgBytes.Length);		
				bytes[bytes.Length - 1] = 0;
				sent = client.Send(bytes);
			} else {
				// The socket is switched to non-blocking on a send with no pending tail, so Send
				// may accept only part of the buffer.
				if (client.Blocking)
				{
					client.Blocking = false;
				}
				byte[] msgBytes = Encoding.UTF8.GetBytes(message);
				bytes = new byte[msgBytes.Length + 1];
				msgBytes.CopyTo(bytes, 0);
				bytes[bytes.Length - 1] = 0;
				sent = client.Send(bytes);
			}

			// For example, "abc" becomes 4 bytes; if Send takes 2, the last 2 bytes are kept and
			// prepended to the next message.
			if (sent < bytes.Length) {
				lostData = new byte[bytes.Length - sent];
				Array.Copy(bytes, sent, lostData, 0, bytes.Length - sent);
			} else {
				lostData = null;
			}
			if (client.Poll(1, SelectMode.SelectRead) && client.Available == 0) {
				return 0;
			}

			return 0;
		} catch {
			return 0;
		}
	}
}
