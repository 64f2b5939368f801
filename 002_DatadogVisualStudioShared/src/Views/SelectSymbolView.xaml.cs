/*
 * Modal picker that shows Items and reports SelectedItem. Both properties raise PropertyChanged on
 * every set, even when the value is unchanged, so any binding refreshes. CloseCommand confirms the
 * pick with DialogResult true, after which the caller reads SelectedItem.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Views
{
    public sealed partial class SelectSymbolView : ISelectSymbolView, INotifyPropertyChanged
    {
        private object selectedItem;
        private IEnumerable<object> items;

        public SelectSymbolView()
        {
            InitializeComponent();
        }

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public IEnumerable<object> Items
        {
            get => items;
            set
            {
                items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand; it captures only this view, so every instance acts
        /// alike.
        /// </summary>
        public ICommand CloseCommand => new RelayCommand(() =>
        {
            DialogResult = true;
            Close();
        });

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass their names explicitly; without that, CallerMemberName would fill in
        /// the caller's name.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        bool? ISelectSymbolView.ShowModal()
        {
            return ShowModal();
        }
    }
}
