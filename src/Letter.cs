/// <summary>
/// Holds one character with a resource name, an integer size and an X/Y offset, which stays zero
/// under the three-argument constructor.
/// </summary>
public class Letter {
	public char c;
	public string resource;
	public int size;
	public float offsetX;
	public float offsetY;

	public Letter (char c, string resource, int size) {
		this.c = c;
		this.resource = resource;
		this.size = size;
	}

	public Letter (char c, string resource, int size, float offsetX, float offsetY) {
		this.c = c;
		this.resource = resource;
		this.size = size;
		this.offsetX = offsetX;
		this.offsetY = offsetY;
	}

}
