using System;
using static MiteVik.DevCon;
using System.Collections.Generic;

namespace MiteVik
{
	/// <summary>
	/// Dev command attribute, Used for reflection to process dev cons on given methods. The declaring classes 
	/// MUST have a default constructor and currently can only return one parameter.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class DevCommandAttribute : Attribute
	{
	    /// <summary>
	    ///  Initializes a new instance of the <see cref="MiteVik.DevCommandAttribute"/> class.
	    /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="help">Help Text.</param>
        /// <param name="errorType">Error type.</param>
	    public DevCommandAttribute(string command, string help, CastErrorType errorType = CastErrorType.FailWithError)
	    {
	        _command = command;
	        _help = help;
            _errorType = errorType;
	    }
		
        private string _command;

        /// <summary>
        /// Gets the command string used for execution.
        /// </summary>
        /// <value>The command.</value>
        public string Command
	    {
	        get
	        {
	            return _command;
	        }
	    }
		
        private string _help;

        /// <summary>
        /// Gets the help text displayed when "help" command is used.
        /// </summary>
        /// <value>The help.</value>
        public string Help
	    {
	        get
	        {
	            return _help;
	        }
	    }
		
        private CastErrorType _errorType;

        /// <summary>
        /// Gets the type of the error to return if commands fail to execute properly, Use DevConCastErrorType.CallAnyway if you
        /// want the method to be executed even if there are no parameters on the command.
        /// </summary>
        /// <value>The type of the error.</value>
        public CastErrorType ErrorType
	    {
	        get
	        {
	            return _errorType;
	        }
	    }
	}
    /// <summary>
    /// Dev con entry. Gets created to allow users to use commands again
    /// </summary>
    public class DevConEntry
    {
		private String _entry;

        /// <summary>
        /// Gets the entry text content
        /// </summary>
        /// <value>The entry.</value>
        public String Entry {
			get {
				return _entry;
			}
		}
		
		private String _type;

        /// <summary>
        /// Gets the type of entry (ie. Console.print)
        /// </summary>
        /// <value>The type.</value>
        public String Type {
			get {
				return _type;
			}
		}
		
		private String _stackTrace;

        /// <summary>
        /// Only exists when submitting an exception, Gets the stack trace for the exception
        /// </summary>
        /// <value>The stack trace.</value>
        public String StackTrace {
			get {
				return _stackTrace;
			}
		}
		
		private DateTime _timeStamp;

        /// <summary>
        /// Gets the time stamp of the moment the entry was created.
        /// </summary>
        /// <value>The time stamp.</value>
        public DateTime TimeStamp {
			get {
				return _timeStamp;
			}
		}
		
		private UnityEngine.Color _color = UnityEngine.Color.white;

        /// <summary>
        /// Gets the color of the console entry for this item
        /// </summary>
        /// <value>The color.</value>
        public UnityEngine.Color Color {
			get {
				return _color;
			}
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="MiteVik.DevConEntry"/> class.
        /// </summary>
        /// <param name="entry">Entry.</param>
        /// <param name="type">Type.</param>
        /// <param name="stackTrace">Stack trace.</param>
        /// <param name="color">Color.</param>
        public DevConEntry(String entry, String type, String stackTrace, UnityEngine.Color color)
        {
            this._entry = entry;
            this._type = type;
            // Stamped with local time at construction, not when the entry is displayed.
            this._timeStamp = DateTime.Now;
            this._stackTrace = stackTrace;
            this._color = color;
        }
	}
}
