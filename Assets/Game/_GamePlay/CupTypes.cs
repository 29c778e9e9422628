/// <summary>
/// Типы стаканчиков (номера совпадают с t="" в Descriptions.xml)
/// </summary>
public enum CupTypes
{
    /// <summary>
    /// The numbers serve as array indexes and stat keys. Keep explicit values when adding types.
    /// </summary>
    Base1,
    Base2,
    Base3,
    Base4,
    Base5,
    Base6,
    Base7,
    Base8,
    Bomb,
    Freeze,
    Question,
    Chameleon,
    SOS,
    MagnetNeg,
    MagnetPos,
    Pig = 17,
    Totem,
    Clock,
    Reactor,
    Hive,
    Necromancer,
    NecromancerMother,
    Hippo = 28,
    None,
    Count,
    MagnetRemNeg = MagnetPos, MagnetRemPos = MagnetNeg,
}
