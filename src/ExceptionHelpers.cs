using System;
using System.Collections.Generic;

namespace BrutalLegendModManager
{
  public static class ExceptionHelpers
  {
    /// <summary>
    /// Traverses the exceptions tree, looking for messages that might be different
    /// from the primary message (inner exceptions and aggregate exceptions too), and
    /// spits out a combined message, so that the user can see the distinct messages
    /// as one message.
    /// </summary>
    public static string BestMessage(this Exception primaryException)
    {
      List<string> distinctMessages = null;

      // Each entry carries its parent's message, so a child is reported only when its text is not
      // already part of the parent's text.
      var exceptions = new Stack<(Exception ex, string parentMessage)>();
      exceptions.Push((primaryException, null));

      while (exceptions.Count > 0)
      {
        var (ex, parentMessage) = exceptions.Pop();

        if (ex != null)
        {
          if (parentMessage != null)
          {
            // Ordinal substring test: wrapper messages that embed the inner message add nothing
            // new.
            if (parentMessage.IndexOf(ex.Message, StringComparison.Ordinal) == -1)
            {
              if (distinctMessages == null)
              {
                distinctMessages = new List<string>();
              }
              if (!distinctMessages.Contains(ex.Message))
              {
                distinctMessages.Add(ex.Message);
              }
            }
          }
          if (ex.InnerException != null)
          {
            // Inner exceptions are walked depth-first, with no depth limit.
            exceptions.Push((ex.InnerException, ex.Message));
          }
          if (ex is AggregateException aggEx)
          {
            foreach (var innerEx in aggEx.InnerExceptions)
            {
              exceptions.Push((innerEx, ex.Message));
            }
          }
        }
      }

      // Example: "Load failed" wrapping "File missing" gives "Load failed -- File missing".
      return (distinctMessages?.Count > 0)
        ? primaryException.Message + " -- " + string.Join(" -- ", distinctMessages)
        : primaryException.Message;
    }
  }
}
