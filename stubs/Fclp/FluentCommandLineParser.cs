// Stand-in for the Fclp command-line parser (not served by any registry): options declared on the
// properties of a class and read from "-Name value", "-Name:value" or "/Name value"; a list takes
// the values up to the next option, an enum its named value, a flag its presence.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Fclp.Internals;

namespace Fclp
{
    public class FluentCommandLineParser<T> where T : new()
    {
        private readonly List<Option> options = new List<Option>();
        private HelpOption help;

        public T Object { get; } = new T();

        public bool IsCaseSensitive { get; set; } = true;

        public ICommandLineOptionFluent<TProperty> Setup<TProperty>(Expression<Func<T, TProperty>> property)
        {
            var option = new Option<TProperty>((PropertyInfo)((MemberExpression)property.Body).Member);
            options.Add(option);
            return option;
        }

        public IHelpCommandLineOptionFluent SetupHelp(params string[] names) => help = new HelpOption(names);

        /// <summary>
        /// Reads the arguments into Object; tokens before the first option (the program's path)
        /// are skipped.
        /// </summary>
        public ICommandLineParserResult Parse(string[] args)
        {
            var result = new ParserResult();
            var comparison = IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (var i = 0; i < args.Length; i++)
            {
                if (!IsOption(args[i]))
                    continue;
                var token = args[i].TrimStart('-', '/');
                var separator = token.IndexOfAny(new[] { ':', '=' });
                var name = separator < 0 ? token : token.Substring(0, separator);
                var values = new List<string>();
                if (separator >= 0)
                    values.Add(token.Substring(separator + 1));
                else
                    for (; i + 1 < args.Length && !IsOption(args[i + 1]); i++)
                        values.Add(args[i + 1]);
                if (help != null && help.Names.Any(helpName => string.Equals(helpName, name, comparison)))
                {
                    result.HelpCalled = true;
                    help.Show(options);
                    continue;
                }
                var option = options.FirstOrDefault(o => string.Equals(o.LongName, name, comparison) || string.Equals(o.ShortName, name, comparison));
                try
                {
                    option?.Bind(Object, values);
                }
                catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception is InvalidCastException)
                {
                    result.Errors.Add(name + ": " + exception.Message);
                }
            }
            return result;
        }

        private static bool IsOption(string token) => token.Length > 1 && (token[0] == '-' || token[0] == '/');

        private abstract class Option : ICommandLineOption
        {
            public string ShortName { get; protected set; }
            public string LongName { get; protected set; }
            public string Description { get; protected set; }

            public abstract void Bind(T target, List<string> values);
        }

        private class Option<TProperty> : Option, ICommandLineOptionFluent<TProperty>
        {
            private readonly PropertyInfo property;

            public Option(PropertyInfo property)
            {
                this.property = property;
                LongName = property.Name;
            }

            public ICommandLineOptionFluent<TProperty> As(string longName)
            {
                LongName = longName;
                return this;
            }

            public ICommandLineOptionFluent<TProperty> As(char shortName, string longName)
            {
                ShortName = shortName.ToString();
                return As(longName);
            }

            public ICommandLineOptionFluent<TProperty> WithDescription(string description)
            {
                Description = description;
                return this;
            }

            public override void Bind(T target, List<string> values) => property.SetValue(target, Convert(typeof(TProperty), values));

            private static object Convert(Type type, List<string> values)
            {
                if (type == typeof(bool))
                    return values.Count == 0 || bool.Parse(values[0]);
                if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
                {
                    var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                    foreach (var value in values)
                        list.Add(Convert(itemType, new List<string> { value }));
                    return type.IsArray ? list.Cast<object>().ToArray() : list;
                }
                var single = values.FirstOrDefault() ?? throw new FormatException("A value is missing.");
                if (type.IsEnum)
                    return Enum.Parse(type, single, true);
                return System.Convert.ChangeType(single, Nullable.GetUnderlyingType(type) ?? type, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        private class HelpOption : IHelpCommandLineOptionFluent
        {
            private Action<string> callback;
            private string header;
            private ICommandLineOptionFormatter formatter;

            public HelpOption(string[] names)
            {
                Names = names;
            }

            public string[] Names { get; }

            public IHelpCommandLineOptionFluent Callback(Action<string> callback)
            {
                this.callback = callback;
                return this;
            }

            public IHelpCommandLineOptionFluent WithHeader(string header)
            {
                this.header = header;
                return this;
            }

            public IHelpCommandLineOptionFluent WithCustomFormatter(ICommandLineOptionFormatter formatter)
            {
                this.formatter = formatter;
                return this;
            }

            /// <summary>
            /// Hands the help text to the callback: the header, then the formatter's text of the
            /// options (each option's names and description when no formatter is given).
            /// </summary>
            public void Show(IEnumerable<ICommandLineOption> options)
            {
                var text = formatter != null
                    ? formatter.Format(options)
                    : string.Join(Environment.NewLine, options.Select(option => "-" + option.LongName + "\t" + option.Description));
                callback?.Invoke(string.IsNullOrEmpty(header) ? text : header + Environment.NewLine + text);
            }
        }

        private class ParserResult : ICommandLineParserResult
        {
            public List<string> Errors { get; } = new List<string>();
            public bool HasErrors => Errors.Count > 0;
            public bool HelpCalled { get; set; }
            public string ErrorText => string.Join(Environment.NewLine, Errors);
        }
    }

    public interface ICommandLineOptionFluent<TProperty>
    {
        ICommandLineOptionFluent<TProperty> As(string longName);
        ICommandLineOptionFluent<TProperty> As(char shortName, string longName);
        ICommandLineOptionFluent<TProperty> WithDescription(string description);
    }

    public interface IHelpCommandLineOptionFluent
    {
        IHelpCommandLineOptionFluent Callback(Action<string> callback);
        IHelpCommandLineOptionFluent WithHeader(string header);
        IHelpCommandLineOptionFluent WithCustomFormatter(ICommandLineOptionFormatter formatter);
    }

    public interface ICommandLineParserResult
    {
        bool HasErrors { get; }
        bool HelpCalled { get; }
        string ErrorText { get; }
    }

    /// <summary>
    /// Makes the help text of the options.
    /// </summary>
    public interface ICommandLineOptionFormatter
    {
        string Format(IEnumerable<ICommandLineOption> options);
    }
}

namespace Fclp.Internals
{
    public interface ICommandLineOption
    {
        string ShortName { get; }
        string LongName { get; }
        string Description { get; }
    }
}

namespace Fclp.Internals.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
    }
}
