/*
 * On its first Update, lines up a random number of parked prop cars from one side edge of this
 * object. Another car is added only while Random.value < carChance, up to maxCars. Each car is
 * parented to this object's parent, spaced by gap, made kinematic, stripped of audio and marked as
 * a prop so NonPlayerCar skips driving it.
 */
using UnityEngine;

public class PlaceCarsScript : MonoBehaviour
{
	public bool initialized;
	public bool rotate;
	public float carChance = 0.5f;
	public int maxCars = 3;
	public float gap = 0.35f;
	
	private void Start()
	{
		
	}
	
	private void Update()
	{
		if (!initialized)
		{
			// x starts at the right edge of the bounds, or the left when rotate is set, and walks
			// inward.
			float width = GetComponent<Renderer>().bounds.size.x / 2f;
			float x = gameObject.transform.localPosition.x;
			
			if (rotate)
			{
				x -= width;
			}
			else
			{
				x += width;
			}
			
			// The roll is in the loop condition, so the first failed roll stops placement. With
			// carChance 0.5, at least two cars appear a quarter of the time.
			for (int i = 0; i < maxCars && Random.value < carChance; i += 1)
			{
				GameObject model = MainGame.GetRandomCarPrefab ();
				
				GameObject instance = Instantiate(model, new Vector3(), Quaternion.identity);
				NonPlayerCar npi = instance.GetComponent<NonPlayerCar>();
				
				instance.transform.parent = gameObject.transform.parent;
				
				var length = instance.GetComponent<Renderer>().bounds.size.z;
				// The root renderer length centres each car, but the full tree bounds advance x,
				// so parts sticking out widen the spacing.
				float postFixedLength = Constants.GetBoundsOfTree(instance).size.z;
				
				instance.transform.localRotation = gameObject.transform.localRotation;
				Vector3 oldPosition = gameObject.transform.localPosition;
				instance.transform.localPosition = new Vector3(rotate ? (x + length / 2) : (x - length / 2), 0, oldPosition.z);
				if (rotate)
				{
					x += postFixedLength + gap;
				}
				else
				{
					x -= postFixedLength + gap;
				}
				
				instance.GetComponent<Rigidbody>().isKinematic = true;
				
				var sources = instance.GetComponents<AudioSource>();
				foreach (var source in sources)
				{
					Destroy(source);
				}
				
				instance.tag = "Prop";
				npi.prop = true;
			}
			
			initialized = true;
		}
	}
}
