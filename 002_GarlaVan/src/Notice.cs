/*
 * Data for one notice: numeric id and type, a title, a url and a colour string; unset fields
 * default to 0 or null.
 */
namespace GarlaVan
{
    public class Notice
    {
        public int id;
        public string title;
        public string url;
        public string color;
        public int type;
    }
}
