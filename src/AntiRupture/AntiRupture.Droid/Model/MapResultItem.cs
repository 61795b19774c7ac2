namespace AntiRupture.Droid
{
    /// <summary>
    /// Sugestão de endereço da busca (Google Places).
    /// </summary>
    public class MapResultItem
    {
        public string Primary_Text { get; set; }
        public string Secondary_Text { get; set; }
        public string Place_Id { get; set; }
    }
}
