/*
 * Holds one classification result as a list of label and probability entries.
 */
using System.Collections.Generic;

namespace NotaReal.Droid.Models
{
    public class PredictionResult
    {
        public List<Classification> Predictions { get; set; }
    }
}
