/*
 * An immutable pair of a tag name and its probability, both set once by the constructor.
 */
namespace NotaReal.Droid.Models
{
    public class Classification
    {
        public Classification(string tagName, double probability)
        {
            TagName = tagName;
            Probability = probability;
        }

        public string TagName { get; }

        public double Probability { get; }
    }
}
