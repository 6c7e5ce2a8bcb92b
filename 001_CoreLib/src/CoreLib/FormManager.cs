/*
 * Interface exposing a JS engine and a LiteHtml container, plus a string-taking call and a
 * parameterless call.
 */
using LiteHtmlSharp;

namespace CoreLib
{
    public interface FormManager
    {
        void PublishGroup(string colorInstance);
        IconHelper JSEngine { get; }
        Container LiteHtmlContainer { get; }
        void QuoteDrive();
    }
}
