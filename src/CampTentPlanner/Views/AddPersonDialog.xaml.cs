/*
 * Collects a person's name, notes, gender and type in a modal window that serves both adding and
 * editing. Passing an existing Person pre-fills the fields and relabels the window. OK trims and
 * checks the name, copies the chosen values into the public properties and sets DialogResult to
 * true, while Cancel sets it to false. Only in add mode is a new Person built into NewPerson.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CampTentPlanner.Helpers;
using CampTentPlanner.Models;

namespace CampTentPlanner.Views
{
    public partial class AddPersonDialog : Window
    {
        public Person? NewPerson { get; private set; }
        public string PersonName { get; private set; } = "";
        public Gender SelectedGender { get; private set; }
        public PersonType SelectedPersonType { get; private set; }
        public string PersonNotes { get; private set; } = "";
        /// <summary>
        /// Null means add mode; the edited person is only read to pre-fill the fields and is never
        /// changed here.
        /// </summary>
        private readonly Person? editingPerson;

        public AddPersonDialog(Person? person = null)
        {
            InitializeComponent();
            editingPerson = person;
            // Preselecting index 0 keeps the enum casts in OkButton_Click away from -1 when the
            // user never touches a combo box.
            GenderComboBox.SelectedIndex = 0;
            PersonTypeComboBox.SelectedIndex = 0;

            if (editingPerson != null)
            {
                Title = "Edit Person";
                HeadingText.Text = "Edit Person";
                OkButton.Content = "Save";
                NameTextBox.Text = editingPerson.Name;
                NotesTextBox.Text = editingPerson.Notes;
                // Combo box item order is taken to match the enum's numeric values, both here and
                // in the casts back in OkButton_Click.
                GenderComboBox.SelectedIndex = (int)editingPerson.Gender;
                PersonTypeComboBox.SelectedIndex = (int)editingPerson.PersonType;
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            NameTextBox.Focus();
            // Selecting the text lets typing replace a pre-filled name when editing.
            NameTextBox.SelectAll();
            Keyboard.Focus(NameTextBox);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var name = NameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                DialogHelper.Show(this, "Please enter a name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            PersonName = name;
            PersonNotes = NotesTextBox.Text.Trim();
            SelectedGender = (Gender)GenderComboBox.SelectedIndex;
            SelectedPersonType = (PersonType)PersonTypeComboBox.SelectedIndex;

            // In edit mode NewPerson stays null and the results exist only in the properties
            // above.
            if (editingPerson == null)
            {
                NewPerson = new Person(PersonName, SelectedGender, SelectedPersonType)
                {
                    Notes = PersonNotes,
                    X = 0,
                    Y = 0
                };
            }

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
