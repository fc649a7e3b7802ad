/*
 * Gathers up to ten people at once from a fixed grid of rows, each a name box with gender and type
 * combo boxes found by name as NameN, GenderN and TypeN. On construction the rows are given a tab
 * order. Add rebuilds NewPeople from every row with a non-blank name and refuses to close while
 * none qualify. Cancel closes with DialogResult false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CampTentPlanner.Helpers;
using CampTentPlanner.Models;

namespace CampTentPlanner.Views
{
    public partial class BulkAddPeopleDialog : Window
    {
        /// <summary>
        /// Holds only rows with a non-blank name, in row order; each Person gets just name, gender
        /// and type, with no notes or position set.
        /// </summary>
        public List<Person> NewPeople { get; private set; } = new List<Person>();

        public BulkAddPeopleDialog()
        {
            InitializeComponent();
            SetupTabOrder();
        }

        private void SetupTabOrder()
        {
            // Ensure proper tab order: Name -> Gender -> Type -> next Name
            for (int row = 1; row <= 10; row++)
            {
                var nameBox = (TextBox?)FindName($"Name{row}");
                var genderCombo = (ComboBox?)FindName($"Gender{row}");
                var typeCombo = (ComboBox?)FindName($"Type{row}");
                
                // A row missing any of its three controls keeps its default tab order and is
                // skipped.
                if (nameBox != null && genderCombo != null && typeCombo != null)
                {
                    // Row r takes indices 3(r-1) to 3(r-1)+2, so row 3 uses 6, 7 and 8 and Tab
                    // walks each row left to right before moving down.
                    KeyboardNavigation.SetTabIndex(nameBox, (row - 1) * 3);
                    KeyboardNavigation.SetTabIndex(genderCombo, (row - 1) * 3 + 1);
                    KeyboardNavigation.SetTabIndex(typeCombo, (row - 1) * 3 + 2);
                }
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            var firstNameBox = (TextBox?)FindName("Name1");
            firstNameBox?.Focus();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first means a click that fails validation followed by another click never
            // leaves duplicates.
            NewPeople.Clear();

            // Collect all valid people from the grid
            for (int row = 1; row <= 10; row++)
            {
                var nameBox = (TextBox?)FindName($"Name{row}");
                var genderCombo = (ComboBox?)FindName($"Gender{row}");
                var typeCombo = (ComboBox?)FindName($"Type{row}");

                if (nameBox != null && genderCombo != null && typeCombo != null)
                {
                    var name = nameBox.Text.Trim();
                    // Blank rows are skipped silently, and their gender and type choices are
                    // ignored.
                    if (!string.IsNullOrEmpty(name))
                    {
                        // Casts assume combo item order matches the enum's numeric values.
                        var gender = (Gender)genderCombo.SelectedIndex;
                        var personType = (PersonType)typeCombo.SelectedIndex;
                        
                        NewPeople.Add(new Person(name, gender, personType));
                    }
                }
            }

            if (NewPeople.Count == 0)
            {
                DialogHelper.Show(this, "Please enter at least one person.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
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
