namespace Datasuite.Mapping
{
    /// <summary>
    /// Converts an object of one type into a new object of another.
    /// </summary>
    public interface IMapping<in TSource, out TTarget>
    {
        TTarget Map(TSource source);
    }
}
