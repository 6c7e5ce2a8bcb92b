using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Dynamic;
using System.Xml.Serialization;

namespace MetaUI
{
    /// <summary>
    /// class MissingSettingException
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class MissingSettingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MissingSettingException"/> class.
        /// </summary>
        public MissingSettingException()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingSettingException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public MissingSettingException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingSettingException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public MissingSettingException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
