/*
 * Edits a camp's name and date in a modal window pre-filled from the constructor arguments. OK
 * requires a non-blank trimmed name and a chosen date before setting CampName and CampDate and
 * returning true; Cancel returns false and leaves both properties at their defaults.
 */
using System;
using System.Windows;
using CampTentPlanner.Helpers;

namespace CampTentPlanner.Views
{
    public partial class CampDetailsDialog : Window
    {
        public string CampName { get; private set; } = "";
        public DateTime CampDate { get; private set; }

        public CampDetailsDialog(string campName, DateTime campDate)
        {
            InitializeComponent();
            CampNameTextBox.Text = campName;
            // Only the date part is shown, so any time of day in campDate is dropped.
            CampDatePicker.SelectedDate = campDate.Date;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var name = CampNameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                DialogHelper.Show(this, "Please enter a camp name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The picker can be cleared to null, and this check keeps the Value read below from
            // throwing.
            if (!CampDatePicker.SelectedDate.HasValue)
            {
                DialogHelper.Show(this, "Please select a camp date.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            CampName = name;
            // Truncating to Date means a CampDate set here always has midnight as its time.
            CampDate = CampDatePicker.SelectedDate.Value.Date;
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
