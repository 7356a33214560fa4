/*
 * A WPF window for managing template locales. It loads every ".lang" file in a folder into
 * containers, each pairing the file's name with a deserialized TemplateLocale, and lets the user
 * add, rename, remove, save and activate locales. The combo box selection decides which container
 * the save, remove, set-active and value-edit handlers act on. TemplateLocalesChanged counts
 * pending edits, additions and removals, and mTemplateLocaleDeleted remembers unsaved removals so
 * closing can warn. Files are always named through GetPath from Path and a locale name, and
 * callers read the outcome through UpdateLocale and CurrentLocale after the window closes.
 */
using Synoro.Products.Common;
using Synoro.Products.Common.UI;
using Synoro.Products.Globalization.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Synoro.Products.Globalization.UI
{
    /// <summary>
    /// Interaktionslogik für TemplateLocaleEditor.xaml
    /// </summary>
    public partial class TemplateLocaleEditor : synoroWindow
    {
        /// <summary>
        /// Key list handed to every locale: loaded ones get it through UpdateKeys, new ones through
        /// the TemplateLocale constructor.
        /// </summary>
        public List<string> AvailableKeys { get; set; }

        public static readonly DependencyProperty CanUpdateLocaleProperty =
           DependencyProperty.Register("CanUpdateLocale", typeof(bool),
             typeof(TemplateLocaleEditor), new PropertyMetadata(false));
        public bool CanUpdateLocale
        {
            get { return (bool)GetValue(CanUpdateLocaleProperty); }
            set { SetValue(CanUpdateLocaleProperty, value); }
        }

        /// <summary>
        /// Returns the locale of the first container flagged IsActive, or null when the list is
        /// empty or none is active.
        /// </summary>
        public TemplateLocale CurrentLocale
        {
            get
            {
                foreach (TemplateLocaleContainer locale in TemplateLocales)
                    if (locale.IsActive)
                        return locale.Locale;
                return null;
            }
        }

        /// <summary>
        /// Set to true when the active container is saved, when Save All writes a dirty active
        /// locale, or when Set Active is clicked; this class never resets it to false.
        /// </summary>
        public bool UpdateLocale { get; set; }

        /// <summary>
        /// A counter, not a flag: it goes up on add, on remove and when a container reports its
        /// locale became dirty, and down when one reports it became clean. Only Save All resets it
        /// to 0.
        /// </summary>
        public static readonly DependencyProperty TemplateLocalesChangedProperty =
          DependencyProperty.Register("TemplateLocalesChanged", typeof(int),
            typeof(TemplateLocaleEditor), new PropertyMetadata(0));
        public int TemplateLocalesChanged
        {
            get { return (int)GetValue(TemplateLocalesChangedProperty); }
            set { SetValue(TemplateLocalesChangedProperty, value); }
        }

        private string mApplicationName;
        public string ApplicationName
        {
            get { return mApplicationName; }
            set { mApplicationName = value; }
        }

        /// <summary>
        /// Set by Remove and cleared by Save All; while set, OnWindowClosing asks whether the
        /// unsaved deletion may be discarded.
        /// </summary>
        private bool mTemplateLocaleDeleted;


        public static readonly DependencyProperty TemplateLocalesProperty =
           DependencyProperty.Register("TemplateLocales", typeof(ObservableCollection<TemplateLocaleContainer>),
             typeof(TemplateLocaleEditor));

        public ObservableCollection<TemplateLocaleContainer> TemplateLocales
        {
            get { return (ObservableCollection<TemplateLocaleContainer>)GetValue(TemplateLocalesProperty); }
            set { SetValue(TemplateLocalesProperty, value); }
        }

        /// <summary>
        /// Folder holding the ".lang" files; GetPath joins it with a locale name.
        /// </summary>
        public string Path;

        public TemplateLocaleEditor(string applicationName, List<string> availableKeys, string path, CultureInfo culture, TemplateLocale currLocale, bool canUpdateLocale)
        {
            InitializeComponent();
            TemplateLocales = new ObservableCollection<TemplateLocaleContainer>();

            // Set on the UI thread so the Properties.Resources texts used in later message boxes
            // follow the requested culture.
            Thread.CurrentThread.CurrentUICulture = culture;

            ApplicationName = applicationName;
            CanUpdateLocale = canUpdateLocale;

            AvailableKeys = availableKeys;
            Path = path;
            mTemplateLocaleDeleted = false;

            TemplateLocalesChanged = 0;

            int selectIdx = 0;
            // A missing folder is created and the list stays empty; otherwise every ".lang" file
            // becomes one container.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            else
            {
                foreach (string file in Directory.GetFiles(path, "*.lang"))
                {
                    FileInfo fileInfo = new FileInfo(file);

                    TemplateLocale locale = TemplateLocale.Deserialize(file);

                    TemplateLocaleContainer container = new TemplateLocaleContainer()
                    {
                        Name = fileInfo.Name.Substring(0, fileInfo.Name.Length - 5),
                        Locale = locale

                    };

                    // Matching uses the deserialized Locale.Name, not the file name. Count before
                    // Add is the index this container is about to get; if several locales match,
                    // each is flagged and the last one is selected.
                    if (currLocale != null && locale.Name == currLocale.Name)
                    {
                        container.IsActive = true;
                        selectIdx = TemplateLocales.Count;
                    }

                    // Lets IsDirty changes on this container move the TemplateLocalesChanged
                    // counter.
                    container.PropertyChanged += OnLocaleContainerPropertyChanged;

                    // Keys are aligned with AvailableKeys first so the completeness check sees the
                    // current key set.
                    locale.UpdateKeys(AvailableKeys);
                    locale.CheckCompleteness();

                    TemplateLocales.Add(container);
                }
            }

            // Bindings resolve against this window, and the selection is set only after the list
            // is complete.
            DataContext = this;
            CbTemplates.SelectedIndex = selectIdx;
        }

        /// <summary>
        /// Only "IsDirty" notifications count: a locale turning dirty adds one and turning clean
        /// subtracts one. The sender must be a TemplateLocaleContainer.
        /// </summary>
        private void OnLocaleContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDirty")
            {
                if (((TemplateLocaleContainer)sender).Locale.IsDirty)
                    TemplateLocalesChanged++;
                else
                    TemplateLocalesChanged--;
            }
        }

        private void BtAddTemplateLocale_Click(object sender, RoutedEventArgs e)
        {
            int count = 1;
            bool valid = false;

            string name = "";
            // Picks the lowest "Language N" with N from 1 not used by any Locale.Name. With
            // "Language 1" and "Language 3" present, 1 is taken, so the result is "Language 2".
            // Files on disk are not consulted.
            while (!valid)
            {
                name = string.Format("Language {0}", count++);
                valid = true;
                foreach (TemplateLocaleContainer container in TemplateLocales)
                {
                    if (container.Locale.Name == name)
                    {
                        valid = false;
                        break;
                    }
                }
            }


            TemplateLocale newLocale = new TemplateLocale(AvailableKeys) { Name = name };
            TemplateLocaleContainer newContainer = new TemplateLocaleContainer()
            {
                Name = name,
                Locale = newLocale,
            };

            newContainer.PropertyChanged += OnLocaleContainerPropertyChanged;

            TemplateLocales.Add(newContainer);
            // Counted explicitly, and selecting the new container makes it the target of Save,
            // Remove and value edits.
            TemplateLocalesChanged++;

            CbTemplates.SelectedItem = newContainer;
        }

        /// <summary>
        /// Removes the selected container from memory only; its file is deleted later by the sweep
        /// in Save All. A selected item is required.
        /// </summary>
        private void BtRemoveTemplateLocale_Click(object sender, RoutedEventArgs e)
        {
            int selectedIdx = CbTemplates.SelectedIndex;
            TemplateLocaleContainer container = (TemplateLocaleContainer)CbTemplates.SelectedItem;
            // Unsubscribed first so later IsDirty changes of the removed container no longer touch
            // the counter.
            container.PropertyChanged -= OnLocaleContainerPropertyChanged;
            TemplateLocales.Remove(container);
            // Keeps the same index and steps back only when the last item was removed. With 3
            // items, removing index 2 leaves Count 2, so index 1 is selected; removing the only
            // item gives -1.
            if (selectedIdx == TemplateLocales.Count)
                selectedIdx -= 1;
            CbTemplates.SelectedIndex = selectedIdx;
            TemplateLocalesChanged++;
            mTemplateLocaleDeleted = true;
        }

        /// <summary>
        /// Shows the name error when the text is blank or equals the Locale.Name of any other
        /// container. BtSave_Click relies on this visibility as its duplicate check.
        /// </summary>
        private void TbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TbName.Text))
            {
                TbNameError.Visibility = Visibility.Visible;
            }
            else
            {
                foreach (TemplateLocaleContainer container in TemplateLocales)
                {
                    if (CbTemplates.SelectedItem != container && container.Locale.Name == TbName.Text)
                    {
                        TbNameError.Visibility = Visibility.Visible;
                        return;
                    }
                }
                TbNameError.Visibility = Visibility.Hidden;
            }
        }


        private void BtSave_Click(object sender, RoutedEventArgs e)
        {
            TemplateLocaleContainer container = (TemplateLocaleContainer)CbTemplates.SelectedItem;

            if (container.IsActive)
                UpdateLocale = true;

            // Checks run in order: empty name, then a duplicate in the list, then a clash with an
            // existing file when renaming. Any failure warns and writes nothing.
            if (string.IsNullOrWhiteSpace(container.Locale.Name))
            {
                MessageBox.Show(Properties.Resources.TemplateLocaleEditor_MsgBox_EmptyName_Text, Properties.Resources.TemplateLocaleEditor_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (TbNameError.Visibility == Visibility.Visible)
            {
                MessageBox.Show(Properties.Resources.TemplateLocaleEditor_MsgBox_DuplicatedName_Text, Properties.Resources.TemplateLocaleEditor_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A rename is detected by Container.Name, the file name, differing from Locale.Name.
            // Renaming "A" to "B" is refused if "B.lang" already exists.
            if (container.Name != container.Locale.Name && File.Exists(GetPath(container.Locale.Name)))
            {
                MessageBox.Show(Properties.Resources.TemplateLocaleEditor_MsgBox_DuplicatedOldName_Text, Properties.Resources.TemplateLocaleEditor_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The old file is deleted before the new one is written, so a rename leaves a single
            // file. Container.Name is then updated so the next save treats the new file as
            // current.
            string path = GetPath(container.Name);
            if (File.Exists(path))
                File.Delete(path);
            path = GetPath(container.Locale.Name);
            container.Locale.SerializeData(path);
            container.Name = container.Locale.Name;
            container.Locale.IsDirty = false;
        }

        private void BtSaveAll_Click(object sender, RoutedEventArgs e)
        {
            // First pass checks every container before anything touches the disk. A blank name or
            // a name equal to an earlier container's selects the offending later one and aborts.
            for (int i = 0; i < TemplateLocales.Count; i++)
            {
                var container = TemplateLocales[i];

                if (string.IsNullOrWhiteSpace(container.Locale.Name))
                {
                    CbTemplates.SelectedIndex = i;
                    MessageBox.Show(Properties.Resources.TemplateLocaleEditor_MsgBox_EmptyName_Text, Properties.Resources.TemplateLocaleEditor_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                for (int j = 0; j < i; j++)
                {
                    if (TemplateLocales[j].Locale.Name == container.Locale.Name)
                    {
                        CbTemplates.SelectedIndex = i;
                        MessageBox.Show(Properties.Resources.TemplateLocaleEditor_MsgBox_DuplicatedName_Text, Properties.Resources.TemplateLocaleEditor_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
            }

            // Deletes every file in the folder, of any extension, whose full path does not exactly
            // equal GetPath of some current locale name. This removes files of removed locales and
            // the old files of renamed ones: after renaming "A" to "B", "A.lang" has no match and
            // is deleted, and "B.lang" is written below.
            foreach (string file in Directory.GetFiles(Path))
            {
                bool found = false;
                foreach (TemplateLocaleContainer container in TemplateLocales)
                {
                    if (GetPath(container.Locale.Name) == file)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    File.Delete(file);
            }
            // Reset here so the Close below finds nothing to warn about once the dirty locales are
            // written.
            TemplateLocalesChanged = 0;
            mTemplateLocaleDeleted = false;

            // Only dirty locales are written; clean ones keep their existing file.
            foreach (TemplateLocaleContainer container in TemplateLocales)
            {
                if (container.Locale.IsDirty)
                {
                    if (container.IsActive)
                        UpdateLocale = true;

                    container.Locale.SerializeData(GetPath(container.Locale.Name));
                    container.Locale.IsDirty = false;
                }
            }

            Close();
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            // Detaching the closing handler lets Cancel close without any prompt, discarding edits
            // in memory.
            Closing -= OnWindowClosing;
            Close();
        }

        /// <summary>
        /// Up to two prompts can appear: one for dirty locales, then one for unsaved removals. The
        /// second answer replaces the first, so answering No and then Yes still closes. A final No
        /// keeps the window open through e.Cancel.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            bool dirty = false;
            foreach (TemplateLocaleContainer container in TemplateLocales)
            {
                if (container.Locale.IsDirty)
                {
                    dirty = true;
                    break;
                }
            }

            MessageBoxResult result = MessageBoxResult.Yes;
            if (dirty)
                result = MessageBox.Show(Properties.Resources.TemplateLocaleEditor_MsgBox_UnsavedChanges_Text, Properties.Resources.TemplateLocaleEditor_Title, MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (mTemplateLocaleDeleted)
                result = MessageBox.Show(Properties.Resources.TemplateLocaleEditor_MsgBox_UnsavedDelete_Text, Properties.Resources.TemplateLocaleEditor_Title, MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.No)
                e.Cancel = true;
        }

        /// <summary>
        /// Builds the file name with a backslash, e.g. Path "Templates" and name "Deutsch" give
        /// "Templates\Deutsch.lang". Save All's sweep compares against this exact string.
        /// </summary>
        private string GetPath(string file)
        {
            return string.Format(@"{0}\{1}.lang", Path, file);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Moves focus from a grid cell into the "TbValue" TextBox of its template. When the
        /// template has no such element, it simulates Tab so focus moves on past the cell. The cell
        /// content must be a ContentPresenter.
        /// </summary>
        private void OnDgTableCellFocus(object sender, RoutedEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null)
            {
                ContentPresenter contentPresenter = (ContentPresenter)((DataGridCell)sender).Content;
                TextBox textbox = (TextBox)contentPresenter.ContentTemplate.FindName("TbValue", contentPresenter);
                if (textbox != null)
                    textbox.Focus();
                else
                    Send(Key.Tab);
            }
        }

        /// <summary>
        /// Builds a KeyDown for the primary keyboard's active source with timestamp 0 and routes it
        /// through InputManager as if the key were pressed. Nothing happens when there is no
        /// keyboard or active source.
        /// </summary>
        public static void Send(Key key)
        {
            if (Keyboard.PrimaryDevice != null)
            {
                if (Keyboard.PrimaryDevice.ActiveSource != null)
                {
                    KeyEventArgs e = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, key) { RoutedEvent = Keyboard.KeyDownEvent };
                    InputManager.Current.ProcessInput(e);
                }
            }
        }

        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }

        /// <summary>
        /// The first click on an unfocused TextBox is marked handled and only gives focus, so the
        /// click's caret placement does not replace the selection made when focus arrives. Later
        /// clicks behave normally.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                if (!tb.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                    tb.Focus();
                }
            }
        }

        /// <summary>
        /// Clears every IsActive flag and then sets the selected one, so exactly one container is
        /// active. It closes without saving, so OnWindowClosing may still prompt.
        /// </summary>
        private void BtSetActive_Click(object sender, RoutedEventArgs e)
        {
            UpdateLocale = true;
            foreach (var container in TemplateLocales)
            {
                container.IsActive = false;
            }
            TemplateLocales[CbTemplates.SelectedIndex].IsActive = true;
            Close();
        }

        /// <summary>
        /// Clears the selection, then rechecks the selected locale. The TextBox Tag holds the
        /// edited key string, which is passed to the sheet- and choice-name checks together with
        /// ApplicationName before completeness is recomputed.
        /// </summary>
        private void TbValue_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            tb.Select(0, 0);

            TemplateLocale locale = TemplateLocales[CbTemplates.SelectedIndex].Locale;
            locale.CheckSheetNames((string)tb.Tag, true, ApplicationName);
            locale.CheckChoiceNames((string)tb.Tag, true, ApplicationName);
            locale.CheckCompleteness();
        }
    }
}
