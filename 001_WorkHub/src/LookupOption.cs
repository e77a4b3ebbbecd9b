namespace Work_Hub
{
    public class LookupOption
    {
        public object Id { get; set; }
        public object Code { get; set; }
        public object Val { get; set; }
        public object V { get; set; }
        public string Name { get; set; }
        public string L { get; set; }

        public override string ToString()
        {
            // Returns Name, else L, else the first non-null of Code, Id, Val, V as text, else an
            // empty string; an empty Name still wins.
            return Name ?? L ?? (Code ?? Id ?? Val ?? V)?.ToString() ?? "";
        }
    }
}
