using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace MelroLor.WPFControls
{
    /// <summary>
    /// Логика взаимодействия для MessageBox.xaml
    /// </summary>
    public partial class MessageBox : CustomControl
    {
        /// <summary>
        /// InitializeComponent must run first: named elements such as Title and Message are null
        /// until it does, and SetMessage writes to them.
        /// </summary>
        public MessageBox(string title, string message, string confirmText)
        {
            InitializeComponent();
            SetMessage(title, message, confirmText);
        }

        /// <summary>
        /// Установка текста на контролы
        /// </summary>
        /// <param name="title">Заголовок окна</param>
        /// <param name="message">Текст окна</param>
        /// <param name="confirmText">Текст кнопки подтверждения</param>
        private void SetMessage(string title, string message, string confirmText)
        {
            Title.Content = title;
            Message.Inlines.AddRange(InlinesFromXaml(message));
            // ToUpper uses the current culture, and a null confirmText throws here.
            ConfirmButton.Content = confirmText.ToUpper();
            CancelButton.Content = Properties.Resources.generalCancelText.ToUpper();
        }

        /// <summary>
        /// Парсинг текста на инлайны
        /// </summary>
        /// <param name="text">Текст над кнопками</param>
        /// <returns></returns>
        private IEnumerable<Inline> InlinesFromXaml(string text)
        {
            // message must be valid XAML inline content, or parsing throws; an unescaped '<' or
            // '&' is enough. Null or empty text gives zero inlines.
            TextBlock textBlock = (TextBlock)XamlReader.Parse
                ("<TextBlock xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + text + "</TextBlock>");
            // Copied into a fixed array so the caller never moves inlines out of textBlock.Inlines
            // while that collection is still being enumerated.
            Inline[] temp = new Inline[textBlock.Inlines.Count];
            int i = 0;
            foreach(Inline inline in textBlock.Inlines)
            {
                temp[i] = inline;
                i++;
            }
            return temp;
        }
    }
}
