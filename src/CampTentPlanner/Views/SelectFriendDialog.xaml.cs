/*
 * Lets the user pick a pair of different people from a shared list and returns them through
 * Person1 and Person2. Both combo boxes bind to the same list, so each can show every person.
 * Validation in OkButton_Click keeps the dialog open until the pair is valid. Only then are the
 * properties filled and DialogResult set to true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CampTentPlanner.Helpers;
using CampTentPlanner.Models;

namespace CampTentPlanner.Views;

public partial class SelectFriendDialog : Window
{
    public Person? Person1 { get; private set; }
    public Person? Person2 { get; private set; }

    public SelectFriendDialog(List<Person> availablePeople)
    {
        InitializeComponent();

        Person1ComboBox.ItemsSource = availablePeople;
        Person2ComboBox.ItemsSource = availablePeople;

        if (availablePeople.Count > 0)
        {
            Person1ComboBox.SelectedIndex = 0;
        }

        // Preselecting indexes 0 and 1 gives a valid pair by default whenever at least two people
        // exist.
        if (availablePeople.Count > 1)
        {
            Person2ComboBox.SelectedIndex = 1;
        }
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        if (Person1ComboBox.SelectedItem == null || Person2ComboBox.SelectedItem == null)
        {
            DialogHelper.Show(this, "Please select two people.", "Validation Error", 
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var p1 = (Person)Person1ComboBox.SelectedItem;
        var p2 = (Person)Person2ComboBox.SelectedItem;

        // Matching Ids are rejected even when the two selected objects are different instances.
        if (p1.Id == p2.Id)
        {
            DialogHelper.Show(this, "Please select two different people.", "Validation Error", 
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        Person1 = p1;
        Person2 = p2;
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
