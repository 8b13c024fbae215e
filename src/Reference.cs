/// <summary>
/// Wraps one value in a class, as PersistActivation does to store a bool through ZipFileHelper.
/// </summary>
public class Reference<T>
{
    public T value;

    public Reference(T _value)
    {
        value = _value;
    }
}
