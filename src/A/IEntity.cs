namespace A {
    /// <summary>
    /// Every member is settable, so implementations cannot be immutable.
    /// </summary>
    internal interface IEntity {
        int Id {
            get;
            set;
        }
        string Name {
            get;
            set;
        }
        string EntityName {
            get;
            set;
        }
        NEF.MEF Kind {
            get;
            set;
        }
    }
}
