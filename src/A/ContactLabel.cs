/*
 * Holds one label entry: a fixed numeric id, a lookup name, display text, category flags and an
 * origin. All are set once in the constructor and read back through get-only properties.
 */
namespace A
{
    internal class ContactLabel : IZH
    {
        private int id;

        private string displayName;

        private string name;

        private KZH category;

        private JZH origin;

        public ContactLabel(int id, string name, string displayName, KZH category, JZH origin)
        {
            this.id = id;
            this.name = name;
            this.displayName = displayName;
            this.category = category;
            this.origin = origin;
        }

        /// <summary>
        /// Yields the display text rather than the lookup name.
        /// </summary>
        public override string ToString()
        {
            return displayName;
        }

        public int TB => id;

        public string BE => displayName;

        public string AJ => name;

        public KZH BJ => category;

        public JZH VI => origin;
    }
}
