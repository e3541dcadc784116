/*
 * RemoveAt moves the last element into the freed slot, so removal takes constant time but changes
 * element order.
 */
namespace ExEngine {
	public class ExCollection<T> : ExVector<T> {
		public ExCollection() {
		}
		public ExCollection(int capacity) : base(capacity) {
		}

		public void RemoveAt(int index) {
			elements[index] = elements[numElement - 1];
			--numElement;
		}
	}
}
