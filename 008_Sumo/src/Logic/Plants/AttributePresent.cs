namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Where an attribute was found; see the note below about True and False.
    /// </summary>
    enum AttributePresent
    {
        NotPresent, AsAttribute, InAttributeGroup, InGUIGroup, GlobalAttribute, True, False
        //true and false are not actual return values, they are shortcuts to allow the following check:
        //"IsPresent(att) == true" to evaluate to true if att is present and represents true
        //"IsPresent(att) == false" to evaluate to true if att is not present or represents false
    }
}
