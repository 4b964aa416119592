namespace WebSettings
{
    // Codes of the SEPTIK module's rows in web_settings.
    public static class SEPTIK
    {
        public const string Image = "14";
    }
}
