/*
 * An item with a settable Position, extending the XVD and ANH contracts.
 */
namespace A {
    internal interface IOrderedItem : XVD, ANH {
        int Position {
            get;
            set;
        }
    }
}
