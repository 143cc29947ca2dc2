/*
 * Both classes have empty constructors, so they behave exactly like ListView and ViewCell.
 */
using Xamarin.Forms;

namespace ZenneBex.Controlls
{
    public class DraggableListView : ListView
    {
        public DraggableListView()
        {
   
        }
    }

    public class DraggableViewCell : ViewCell
    {
        public DraggableViewCell()
        {
          
        }
    }
}
