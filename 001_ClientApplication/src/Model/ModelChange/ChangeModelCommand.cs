/*
 * Parameterless delegate for a model change, returning a bool to its caller.
 */
namespace ClientApplication.Model.ModelChange
{
    public delegate bool ChangeModelCommand();
}
