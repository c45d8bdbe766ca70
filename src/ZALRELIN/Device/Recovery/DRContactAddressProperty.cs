namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A postal address of a recovered person (<see cref="DRContact.vContactAddress"/>).
    /// </summary>
    public unsafe sealed class DRContactAddressProperty
    {
        /// <summary>The label as the address book keeps it (e.g. "_$!&lt;Home&gt;!$_"); null when none.</summary>
        public string Name { get; internal set; }

        /// <summary>
        /// The parts of the address. Never null; it lives in native memory that stays valid during
        /// the callback that receives the person.
        /// </summary>
        public DRContactAddressValue* cAddress { get; internal set; }
    }
}
