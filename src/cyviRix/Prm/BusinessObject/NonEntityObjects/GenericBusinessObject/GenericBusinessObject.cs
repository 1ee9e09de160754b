namespace cyviRix.Prm.BusinessObject.NonEntityObjects.GenericBusinessObject
{
    /// <summary>A business object that is not a table row, handed to content sources as a sub-object.</summary>
    public class GenericBusinessObject
    {
    }
}
