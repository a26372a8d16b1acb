/*
 * Holds one string that the Value property reads and writes through the public val field.
 */
namespace Dalrodex.DocumentCapture.Dynamics.Nav
{
    public class Tester
    {




        public string val;
        public string Value
        {
            get
            {
                return this.val;
            }
           set
        {
            this.val = value;
        }
        }

        public Tester()
        {
        }
    }
}
