namespace EspressivoMaster.Model
{
    /// <summary>
    /// A fixed-size array read and written by index, as the coupler boxes bind Coupler[i].
    /// </summary>
    public class SampleCollection<T>
    {
        private readonly T[] arr = new T[16];

        public T this[int i]
        {
            get { return arr[i]; }
            set { arr[i] = value; }
        }
    }
}
