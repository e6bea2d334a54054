/*
 * Builds an equipment container, passing Equipment.CreateEquipment and the optional Dbase to the
 * base constructor.
 */
using Mars.Core;

public class EquipmentContainer : Container
{
    public EquipmentContainer(Player domain, Dbase db = null) : base(domain, Equipment.CreateEquipment, db)
    {
        
    }
}
