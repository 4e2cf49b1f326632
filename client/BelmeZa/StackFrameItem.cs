/*
 * Holds one stack frame's class, method, file and line as strings, each starting as a
 * question-mark placeholder, and defines five ordered log severity levels.
 */
using UnityEngine;
using System;

namespace BelmeZa {
	[System.Serializable]
	public class StackFrameItem
	{
		private const string NA = "?";

		private string mClassName;
		private string mMethodName;
		private string mFileName;
		/// <summary>
		/// Kept as a string, so it can hold the placeholder as well as a number.
		/// </summary>
		private string mLineNumber;

		/// <summary>
		/// A new instance starts with no null fields; the setters below accept any value unchecked.
		/// </summary>
		public StackFrameItem ()
		{
			this.mClassName = NA;
			this.mMethodName = NA;
			this.mFileName = NA;
			this.mLineNumber = NA;
		}

		public string ClassName {
			get { return this.mClassName; }
			set { this.mClassName = value; }
		}

		public string MethodName {
			get { return this.mMethodName; }
			set { this.mMethodName = value; }
		}

		public string FileName {
			get { return this.mFileName; }
			set { this.mFileName = value; }
		}

		public string LineNumber {
			get { return this.mLineNumber; }
			set { this.mLineNumber = value; }
		}
	}

	/// <summary>
	/// Values take the implicit integers 0 to 4 in declared order, from Debug up to Fatal.
	/// </summary>
	public enum LevelIndices {
		Debug, Info, Warn, Error, Fatal
	};
}
