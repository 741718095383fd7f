/// <summary>
/// The publishing account the build is made for; it picks the Parse keys and the social links.
/// </summary>
public class AppEventHandler
{
    public enum Account
    {
        Labcave,
        Wellanor,
        DradaRel,
        JalviTra,
        SYLATRO,
        DORDEBEX,
        DESIGN,
        ORIENT
    }

    public static Account account = Account.Labcave;
}
