/*
 * Callback passing the chosen interval as an int; IFilter declares the same method.
 */
namespace ClientApplication.Model.Filter
{
    public interface SelectTimeIntervalDialogListener
    {
        void OnFinishSelectTimeIntervalDialog(int selected);
    }
}
