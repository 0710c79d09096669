/*
 * Parameterless void delegate used as a model-changed notification signature.
 */
namespace ClientApplication.Model.ModelChange
{
    public delegate void ModelChangedEvent();
}
