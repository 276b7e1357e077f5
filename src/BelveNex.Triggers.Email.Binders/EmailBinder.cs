namespace BelveNex.Triggers.Email.Binders
{
    /// <summary>Binder of the email trigger; carries its tagline through GenericBinder.</summary>
    public class EmailBinder : GenericBinder
    {
    }
}
