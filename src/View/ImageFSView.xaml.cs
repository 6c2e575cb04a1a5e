/*
 * Keeps the whole photo list and the shown index; the constructor picks the start index, and each
 * swipe moves it by one within the list, redrawing the title and image.
 */
using System;
using System.Collections.Generic;
using TorbeRo.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRo.View
{
    /// <summary>
    /// A business's photos full screen, opened at the one tapped; a swipe moves to the next or the
    /// previous one.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageFSView : ContentPage
    {
        List<Photo> photos;
        int index;

        public ImageFSView(Photo photo, List<Photo> photos)
        {
            InitializeComponent();
            this.photos = photos;
            // A photo not in the list gives IndexOf −1, which opens at the first photo.
            index = Math.Max(photos.IndexOf(photo), 0);
            ShowPhoto();
        }

        private void ShowPhoto()
        {
            // One-based for the reader: index 2 of five photos reads "3 / 5".
            Title = (index + 1) + " / " + photos.Count;
            imgPhoto.Source = photos[index].src;
        }

        private void OnSwipedLeft(object sender, SwipedEventArgs e)
        {
            // At the last photo a further left swipe does nothing; there is no wrap-around.
            if (index < photos.Count - 1)
            {
                index++;
                ShowPhoto();
            }
        }

        private void OnSwipedRight(object sender, SwipedEventArgs e)
        {
            if (index > 0)
            {
                index--;
                ShowPhoto();
            }
        }
    }
}
