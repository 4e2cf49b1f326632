/*
 * Each Get makes a new logger that holds one tag. Log, LogWarning and LogError put "[tag] " before
 * the message and pass it to the engine's log at their level, with the optional context object.
 * LogFormat formats the message first, then hands it to one of those three.
 */
using UnityEngine;

namespace BelmeZa.Logging
{
    /// <summary>
    /// Writes to the engine's log with the logger's tag (usually the caller's class name) in front.
    /// </summary>
    public class TaggedLogger
    {
        readonly string m_Tag;

        TaggedLogger(string aTag)
        {
            m_Tag = aTag;
        }

        public static TaggedLogger Get(string aTag)
        {
            return new TaggedLogger(aTag);
        }

        public void Log(object aMessage, Object aContext = null)
        {
            UnityEngine.Debug.Log(Tagged(aMessage), aContext);
        }

        public void LogWarning(object aMessage, Object aContext = null)
        {
            UnityEngine.Debug.LogWarning(Tagged(aMessage), aContext);
        }

        public void LogError(object aMessage, Object aContext = null)
        {
            UnityEngine.Debug.LogError(Tagged(aMessage), aContext);
        }

        /// <summary>Formats the message, then logs it at aType's level.</summary>
        public void LogFormat(LogType aType, Object aContext, string aFormat, params object[] aArgs)
        {
            var message = string.Format(aFormat, aArgs);
            // Only Error and Warning have their own level here. Every other LogType, Assert and
            // Exception included, goes out as a plain Log.
            if (aType == LogType.Error)
            {
                LogError(message, aContext);
            }
            else if (aType == LogType.Warning)
            {
                LogWarning(message, aContext);
            }
            else
            {
                Log(message, aContext);
            }
        }

        string Tagged(object aMessage)
        {
            // Example: tag "Foo" and message 42 give "[Foo] 42", and a null message gives "[Foo]
            // ".
            return "[" + m_Tag + "] " + aMessage;
        }
    }
}
