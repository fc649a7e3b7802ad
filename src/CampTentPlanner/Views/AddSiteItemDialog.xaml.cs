/*
 * Shows a modal window for naming a site item and choosing its type and one of four size presets,
 * used both to add and to edit. An existing item pre-fills the fields, with its stored scale
 * snapped to the nearest preset. OK trims and checks the name, fills the public properties and, in
 * add mode only, builds NewSiteItem placed at (100, 100). Both buttons set DialogResult and close
 * the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CampTentPlanner.Helpers;
using CampTentPlanner.Models;

namespace CampTentPlanner.Views
{
    public partial class AddSiteItemDialog : Window
    {
        public SiteItem? NewSiteItem { get; private set; }
        public string ItemName { get; private set; } = "";
        public SiteItemType SelectedItemType { get; private set; }
        public double SelectedSizeScale { get; private set; } = 1.0; // Default size scale
        /// <summary>
        /// Null means add mode; the edited item is read only to pre-fill the fields.
        /// </summary>
        private readonly SiteItem? editingItem;

        public AddSiteItemDialog(SiteItem? item = null)
        {
            InitializeComponent();
            editingItem = item;
            ItemTypeComboBox.SelectedIndex = 0; // Default to first item
            // Default to Medium (index 1) size
            ItemSizeComboBox.SelectedIndex = 1;

            if (editingItem != null)
            {
                Title = "Edit Site Item";
                HeadingText.Text = "Edit Site Item";
                OkButton.Content = "Save";
                ItemNameTextBox.Text = editingItem.Name;
                ItemTypeComboBox.SelectedIndex = (int)editingItem.ItemType;
                // A stored scale that is not a preset is snapped, so an item at 1.1 opens as
                // Medium and pressing Save reports 1.0.
                ItemSizeComboBox.SelectedIndex = FindClosestSizeIndex(editingItem.SizeScale);
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            ItemNameTextBox.Focus();
            ItemNameTextBox.SelectAll();
            Keyboard.Focus(ItemNameTextBox);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var name = ItemNameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                DialogHelper.Show(this, "Please enter a site item name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ItemName = name;
            SelectedItemType = (SiteItemType)ItemTypeComboBox.SelectedIndex;
            SelectedSizeScale = GetSelectedScale(ItemSizeComboBox.SelectedIndex);

            // Only add mode builds an object; when editing, NewSiteItem stays null.
            if (editingItem == null)
            {
                NewSiteItem = new SiteItem(ItemName, SelectedItemType)
                {
                    SizeScale = SelectedSizeScale,
                    X = 100,
                    Y = 100
                };
            }

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Returns the preset index whose scale is nearest; for 1.1 the differences are 0.25, 0.1,
        /// 0.15 and 0.4, giving index 1. Values above 1.5 map to index 3, values below 0.85 to
        /// index 0, and on an exact tie the strict comparison keeps the earlier index.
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
        /// Turns a size combo index back into its scale; index -1 (nothing selected) or any index
        /// past 3 falls back to 1.0.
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
