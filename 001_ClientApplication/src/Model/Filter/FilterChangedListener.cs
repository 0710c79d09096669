/*
 * No-argument change callback passed to IFilter.SetFilterChangedListener, so it carries no changed
 * data.
 */
namespace ClientApplication.Model.Filter
{
    public interface FilterChangedListener
    {
        void FilterChanged();
    }
}
