/*
 * Email template editing: target and subject templates with text, HTML and subject previews, a
 * variable dictionary, and commands that take parameters.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxdaRex.WPF.TemplateEditor
{
    public interface IEmailTemplateViewModel : INotifyPropertyChanged
    {
        string TargetTemplate { get; set; }

        string TextTemplatePreview { get; }

        string HtmlTemplatePreview { get; }

        string SubjectTemplate { get; set; }

        /// <summary>
        /// Chooses Text or Html from EmailTemplateType.
        /// </summary>
        EmailTemplateType TemplateType { get; set; }

        string SubjectTextPreview { get; }

        /// <summary>
        /// The command parameter is a string.
        /// </summary>
        RelayCommand<string> InjectTemplateVariableCommand { get; }

        IDictionary<string, string> TemplateVariables { get; }

        /// <summary>
        /// Save and Cancel receive the IClosable to act on as their parameter.
        /// </summary>
        RelayCommand<IClosable> SaveCommand { get; }

        RelayCommand<IClosable> CancelCommand { get; }
    }
}
