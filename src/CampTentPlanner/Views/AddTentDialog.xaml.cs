/*
 * Lets the user name a tent, pick its type, choose one of four size presets and add notes, either
 * for a new tent or to edit an existing one. When editing, the fields start from the given tent
 * and its scale is snapped to the nearest preset. OK requires a non-blank trimmed name, then
 * exposes the choices through the public properties; only a new tent is built into NewTent, placed
 * at (100, 100). Cancel closes with DialogResult false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CampTentPlanner.Helpers;
using CampTentPlanner.Models;

namespace CampTentPlanner.Views
{
    public partial class AddTentDialog : Window
    {
        public Tent? NewTent { get; private set; }
        public string TentName { get; private set; } = "";
        public TentType SelectedTentType { get; private set; }
        public double SelectedSizeScale { get; private set; } = 1.0; // Default size scale
        public string TentNotes { get; private set; } = "";
        /// <summary>
        /// Null selects add mode; the passed tent is only read for pre-filling and is not modified
        /// here.
        /// </summary>
        private readonly Tent? editingTent;

        public AddTentDialog(Tent? tent = null)
        {
            InitializeComponent();
            editingTent = tent;
            TentTypeComboBox.SelectedIndex = 0;
            // Default to Medium (index 1) size
            TentSizeComboBox.SelectedIndex = 1;

            if (editingTent != null)
            {
                Title = "Edit Tent";
                HeadingText.Text = "Edit Tent";
                OkButton.Content = "Save";
                TentNameTextBox.Text = editingTent.Name;
                NotesTextBox.Text = editingTent.Notes;
                // Relies on the type combo listing items in the same order as the enum's numeric
                // values.
                TentTypeComboBox.SelectedIndex = (int)editingTent.TentType;
                // Snapping means a tent saved at 1.4 opens as Extra Large, and pressing Save
                // reports 1.5.
                TentSizeComboBox.SelectedIndex = FindClosestSizeIndex(editingTent.SizeScale);
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            TentNameTextBox.Focus();
            TentNameTextBox.SelectAll();
            Keyboard.Focus(TentNameTextBox);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var name = TentNameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                DialogHelper.Show(this, "Please enter a tent name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            TentName = name;
            TentNotes = NotesTextBox.Text.Trim();
            SelectedTentType = (TentType)TentTypeComboBox.SelectedIndex;
            // The scale comes from the preset table, so it is always one of 0.85, 1.0, 1.25 or
            // 1.5.
            SelectedSizeScale = GetSelectedScale(TentSizeComboBox.SelectedIndex);

            // When editing, NewTent remains null and only the properties carry the new values.
            if (editingTent == null)
            {
                NewTent = new Tent(TentName, SelectedTentType)
                {
                    Notes = TentNotes,
                    SizeScale = SelectedSizeScale,
                    X = 100,
                    Y = 100
                };
            }

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Linear scan for the preset with the smallest absolute difference; 1.4 gives differences
        /// 0.55, 0.4, 0.15 and 0.1, so index 3 wins. A tie keeps the lower index because the
        /// comparison is strict.
        /// </summary>
        private static int FindClosestSizeIndex(double scale)
        {
            // Scale mapping: 0.85 (Extra Small), 1.0 (Medium), 1.25 (Large), 1.5 (Extra Large)
            var sizes = new[] { 0.85, 1.0, 1.25, 1.5 };
            int closestIndex = 0;
            double minDifference = double.MaxValue;
            for (int i = 0; i < sizes.Length; i++)
            {
                var difference = Math.Abs(sizes[i] - scale);
                if (difference < minDifference)
                {
                    minDifference = difference;
                    closestIndex = i;
                }
            }
            return closestIndex;
        }

        /// <summary>
        /// Index -1 or anything beyond 3 yields the Medium scale 1.0.
        /// </summary>
        private static double GetSelectedScale(int index) => index switch
        {
            0 => 0.85, // Extra Small
            1 => 1.0,  // Medium (default)
            2 => 1.25, // Large
            3 => 1.5,  // Extra Large
            _ => 1.0
        };

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
