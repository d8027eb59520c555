namespace TorvoTor.PerfectIt.Core
{
    public class MultiArrayAdjuster
    {
        private readonly string[,] array;

        public MultiArrayAdjuster(string[,] array)
        {
            this.array = array;
        }

        /// <summary>
        /// A copy with the given number of rows more and the given number of columns.
        /// </summary>
        public string[,] GrowMultiDStringArray(int rows, int columns)
        {
            var grown = new string[array.GetLength(0) + rows, columns];
            for (var row = 0; row < array.GetLength(0); row++)
            {
                for (var column = 0; column < array.GetLength(1) && column < columns; column++)
                {
                    grown[row, column] = array[row, column];
                }
            }

            return grown;
        }
    }
}
