using System;

namespace A
{
     /// <summary>
     /// Every property is settable, so holders can change any of the four fields.
     /// </summary>
     interface MVV
    {
        Int32 I { get; set; }
        String Z { get; set; }
        String EntityName { get; set; }
        AVV.JVV WL { get; set; }
	}
}
