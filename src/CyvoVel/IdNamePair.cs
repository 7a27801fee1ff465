namespace CyvoVel
{
    /// <summary>
    /// An id with its display name, as listed in the combo boxes.
    /// </summary>
    public class IdNamePair<TId, TName>
    {
        public IdNamePair(TId id, TName name)
        {
            ID = id;
            Name = name;
        }

        public TId ID { get; private set; }

        public TName Name { get; private set; }
    }
}
