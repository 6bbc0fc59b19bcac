/*
 * Builds a server list at construction from the view model in BindingContext: each available
 * server gets a Grid row with its name and description in two columns, added to Root. Tapping a
 * row passes that row's name label to Highlight, which colours it and clears the other labels kept
 * in _labels.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Launcher.ViewModels;

using Launcher.Helpers;

using Launcher.Models;

namespace Launcher.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServerSelectView : ContentView
    {
        /// <summary>
        /// Holds the name labels in creation order, one per server; Highlight only touches labels
        /// added here.
        /// </summary>
        readonly IList<Label> _labels = new List<Label>();

        public ServerSelectView()
        {
            InitializeComponent();

            var viewModel = BindingContext as ServerSelectionViewModel;

            foreach (var s in viewModel.AvailableServers)
            {
                var container = new Grid();

                var nameLabel = new Label
                {
                    Text = s.Name ?? "",
                    FontSize = 18
                };

                var descriptionLabel = new Label
                {
                    Text = s.Description ?? "",
                    FontSize = 12
                };

                // The lambda captures this iteration's nameLabel, and the recognizer sits on the
                // whole Grid, so tapping either column highlights that row.
                var tapRegion = new TapGestureRecognizer()
                {
                    Command = new Command(() => Highlight(nameLabel))
                };

                container.GestureRecognizers.Add(tapRegion);

                Grid.SetColumn(nameLabel, 0);
                Grid.SetColumn(descriptionLabel, 1);
                container.Children.Add(nameLabel);
                container.Children.Add(descriptionLabel);
                Root.Children.Add(container);
                _labels.Add(nameLabel);
            }
        }

        void Highlight(Label newLabel)
        {
            // With three servers, tapping the second row colours its label and sets the other two
            // to Transparent, so at most one stays highlighted.
            foreach (var label in _labels)
            {
                if(label == newLabel)
                {
                    label.BackgroundColor = Color.FromHex("B49D66");
                }
                else
                {
                    label.BackgroundColor = Color.Transparent;
                }
            }
        }
    }
}
