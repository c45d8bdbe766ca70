/*
 * Event delegate for handlers that receive the sender and a WNF argument.
 */
namespace A {
	internal delegate void ItemEventHandler(object sender, WNF e);
}
