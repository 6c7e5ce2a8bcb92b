/*
 * View model for editing plain-text, HTML and subject email templates, with previews. Each
 * template setter raises change notifications, and TargetTemplate routes reads and writes to the
 * HTML or text template according to TemplateType. The injected renderer function produces each
 * preview on every read. Save and Cancel close the window with true or false, and injecting a
 * variable types its text into whatever element has keyboard focus.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace IxdaRex.WPF.TemplateEditor
{
    public class EmailTemplateViewModel : IEmailTemplateViewModel, INotifyPropertyChanged
    {
        private string _textTemplate;
        private string _htmlTemplate;
        private string _subjectTemplate;
        private EmailTemplateType _templateType = EmailTemplateType.Html;
        /// <summary>
        /// Takes the template text and a flag that is true only for the HTML preview.
        /// </summary>
        private readonly Func<string, bool, string> _templateRenderer;
        public System.Collections.Generic.IDictionary<string, string> TemplateVariables { get; } = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// The caller's variables are copied and one fixed entry is added after them.
        /// Dictionary.Add throws ArgumentException if the caller already supplied that key.
        /// </summary>
        public EmailTemplateViewModel(Func<string, bool, string> templateRenderer, System.Collections.Generic.IDictionary<string, string> templateVariables)
        {
            this._templateRenderer = templateRenderer;
            foreach (var templateVariable in templateVariables)
                TemplateVariables.Add(templateVariable);

            TemplateVariables.Add(MemoryConverter.PublishGroup(32803), MemoryConverter.PublishGroup(32828));

            this.SaveCommand = new RelayCommand<IClosable>(this.SaveTemplates);
            this.CancelCommand = new RelayCommand<IClosable>(this.Cancel);
            this.InjectTemplateVariableCommand = new RelayCommand<string>(this.InjectTemplateVariable);
        }

        public string TextTemplate
        {
            get => _textTemplate;
            set
            {
                // Unchanged values raise no notifications, so bindings do not re-read the previews
                // needlessly.
                if (_textTemplate == value) return;
                _textTemplate = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(MemoryConverter.PublishGroup(32545)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(MemoryConverter.PublishGroup(32570)));
            }
        }

        public string HtmlTemplate
        {
            get => _htmlTemplate;
            set
            {
                if (_htmlTemplate == value) return;
                _htmlTemplate = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(MemoryConverter.PublishGroup(32609)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(MemoryConverter.PublishGroup(32634)));
            }
        }

        /// <summary>
        /// With TemplateType Html, reading or writing goes to HtmlTemplate; any other type uses
        /// TextTemplate.
        /// </summary>
        public string TargetTemplate
        {
            get => this.TemplateType == EmailTemplateType.Html
                ? this.HtmlTemplate
                : this.TextTemplate;
            set
            {
                if (this.TemplateType == EmailTemplateType.Html)
                {
                    this.HtmlTemplate = value;
                }
                else
                {
                    this.TextTemplate = value;
                }
                // This notification is raised even when the inner setter ignored an equal value.
                // The TemplateType setter raises the same notification, so switching type
                // refreshes bindings on this property.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(MemoryConverter.PublishGroup(32673)));
            }
        }


        public string SubjectTemplate
        {
            get => _subjectTemplate;
            set
            {
                if (_subjectTemplate == value) return;
                _subjectTemplate = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(MemoryConverter.PublishGroup(32702)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(MemoryConverter.PublishGroup(32733)));
            }
        }

        public EmailTemplateType TemplateType
        {
            get => _templateType;
            set
            {
                if (_templateType == value) return;
                _templateType = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(MemoryConverter.PublishGroup(32778)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(MemoryConverter.PublishGroup(32673)));
            }
        }

        /// <summary>
        /// Recomputed through the renderer on every read, with no caching.
        /// </summary>
        public string TextTemplatePreview => this._templateRenderer(this.TextTemplate, false);

        public string HtmlTemplatePreview => this._templateRenderer(this.HtmlTemplate, true);

        public string SubjectTextPreview => this._templateRenderer(this.SubjectTemplate, false);

        public RelayCommand<string> InjectTemplateVariableCommand { get; }

        public RelayCommand<IClosable> SaveCommand { get; }

        public RelayCommand<IClosable> CancelCommand { get; }

        public void SaveTemplates(IClosable window)
        {
            // Passing true lets the window's owner tell Save from Cancel.
            window.Close(true);
        }

        public void Cancel(IClosable window)
        {
            window.Close(false);
        }

        public void InjectTemplateVariable(string variable)
        {
            // Raises TextInput on the focused element as if the text were typed, so it lands at
            // the caret of the focused text box. When nothing has focus, FocusedElement is null
            // and the call throws NullReferenceException.
            var inputElement = Keyboard.FocusedElement;
            inputElement.RaiseEvent(
                new TextCompositionEventArgs(
                    InputManager.Current.PrimaryKeyboardDevice,
                    new TextComposition(InputManager.Current, inputElement, variable))
                {
                    RoutedEvent = TextCompositionManager.TextInputEvent
                });
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
