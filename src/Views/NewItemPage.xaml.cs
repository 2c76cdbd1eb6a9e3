using System;
using EASYKASIR.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EASYKASIR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewItemPage : ContentPage
    {
        public Item Item { get; set; }

        public NewItemPage()
        {
            InitializeComponent();
            Item = new Item();
            BindingContext = this;
        }

        /// <summary>
        /// Sends the new item to ItemsViewModel under "AddItem" and closes the modal page.
        /// </summary>
        async void Save_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "AddItem", Item);
            await Navigation.PopModalAsync();
        }
    }
}
