using Xamarin.Forms;

namespace TorbeRo.View
{
    /// <summary>
    /// The Label of the list rows; a platform renderer can draw it with the Myanmar font.
    /// </summary>
    public class MyLabel : Label
    {
    }
}
