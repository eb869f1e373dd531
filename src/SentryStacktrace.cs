/*
 * Captures an exception's stack frames as a list of ExceptionFrame, with file information where it
 * is available. Serialize then turns them into an ArrayList in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Debug = UnityEngine.Debug;

internal class SentryStacktrace
{
    public List<ExceptionFrame> Frames;

    public SentryStacktrace(Exception e)
    {
        var trace = new StackTrace(e, true);

        // GetFrames can return null, which gives an empty list. Frames come innermost first, so
        // Reverse puts the outermost call first.
        this.Frames = (trace.GetFrames() ?? new StackFrame[] {}).Reverse().Select(frame => {
            int lineNumber = frame.GetFileLineNumber();
            // A zero line means no file information is available, so the IL offset is stored in
            // the line field instead.
            if (lineNumber == 0) {
                lineNumber = frame.GetILOffset();
            }

            var method = frame.GetMethod();

            var frameRaven = new ExceptionFrame() {
                Filename = frame.GetFileName(),
                Module = method.DeclaringType == null ? null : method.DeclaringType.FullName,
                Function = method.Name,
                Source = method.ToString(),
                LineNumber = lineNumber,
                ColumnNumber = frame.GetFileColumnNumber()
            };

            return frameRaven;
        }).ToList();
    }

    public ArrayList Serialize()
    {
        var list = new ArrayList();
        for (var i = 0; i < this.Frames.Count; i++)
        {
            list.Add(Frames[i].Serialize());
        }
        return list;
    }
}
