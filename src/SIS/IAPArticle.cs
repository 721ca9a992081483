/*
 * Plain holder for a product's id, title, description and price text.
 */
namespace SIS
{
    public class IAPArticle
    {
        public string id; // Unity Purchasing id
        public string title;
        public string description;
        public string price;
    }
}
