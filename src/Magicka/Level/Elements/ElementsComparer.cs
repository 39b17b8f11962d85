/// <summary>
/// Class used to determine the equality between two instances of the Elements enum.
/// This is useful for dictionaries.
/// </summary>
public class ElementsComparer : System.Collections.Generic.IEqualityComparer<Elements>
{
    public static ElementsComparer Global = new ElementsComparer();

    /// <summary>
    /// Determines whether two instances of the Elements enum are equal.
    /// </summary>
    /// <param name="x">The first instance to compare.</param>
    /// <param name="y">The second instance to compare.</param>
    /// <returns><c>True</c> if the instances are equal; <c>false</c> otherwise.</returns>
    public bool Equals(Elements x, Elements y)
    {
        return x == y;
    }

    /// <summary>
    /// Returns the hash code of an Elements instance. This is simply a cast to <see cref="System.Int32"/>.
    /// </summary>
    /// <param name="obj">An Elements instance.</param>
    /// <returns>The hash code of the Elements instance.</returns>
    public int GetHashCode(Elements obj)
    {
        return (int)obj;
    }
}
