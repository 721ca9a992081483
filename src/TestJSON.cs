/*
 * Round-trips a SavedData subclass through JSON and logs the results. Start builds foo with two
 * dictionary entries and two list entries and logs its JSON. It then fills bar from a hand-written
 * string and logs it before and after changing one entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestJSON : MonoBehaviour {

	[System.Serializable]
	public class Junker {
		public int yum = 1;
	}
	
	[System.Serializable]
	public class Foo : SavedData {
		public Dictionary<string, Junker> junkerDict = new Dictionary<string, Junker>();
		public List<Junker> junkerList = new List<Junker>();
	}
	
	public Foo foo;
	public Foo bar;

	// Use this for initialization
	void Start () {
		// Writing to JSON
		foo = new Foo();
		Junker junkerA = new Junker();
		junkerA.yum = 0;
		Junker junkerB = new Junker();
		junkerB.yum = 1;
		Junker junkerC = new Junker();
		junkerC.yum = 2;
		Junker junkerD = new Junker();
		junkerD.yum = 3;
		foo.junkerDict.Add("a", junkerA);
		foo.junkerDict.Add("b", junkerB);
		foo.junkerList.Add(junkerC);
		foo.junkerList.Add(junkerD);
		
		Debug.Log("foo JSON: "+foo.ToJSONString());
		
		// Reading from JSON
		bar = new Foo();
		// The literal includes trailing commas, a // comment line, an empty object, and fields
		// Junker does not declare, such as extraField, wackyDict and wackyList.
		bar.SetFromJSONString(@"
            {
            ""junkerDict"" : {
                ""three"" : {
                    ""yum"":4,
                },
                ""four"":{
                    ""yum"":5,
                },
            },
            ""junkerList"" : [
                {""yum"":6, },
                {""yum"":7, },
                {},
                {""yum"":8, ""extraField"" : 9,},
                {""wackyDict"" : {
                        ""alpha"" : ""you don't know me"",
                        ""beta"" : 10,
                    },
                },
                {""wackyList"" : [
                        {""gamma"" : 1},
                        {""gamma"" : 2},
                    ],
                },
                // {""yum"":9,},
            ],
            }
        ");
		
		Debug.Log("bar JSON: "+bar.ToJSONString());
		// The literal gives "four" a yum of 5 and the second list element a yum of 7.
		Debug.Log("bar.junkerDict[\"four\"].yum: "+bar.junkerDict["four"].yum);
		Debug.Log("bar.junkerList[1].yum: "+bar.junkerList[1].yum);
		
		// Indexes 1 and 3 need the parsed list to hold at least four entries; otherwise List<T>
		// throws ArgumentOutOfRangeException.
		bar.junkerList[3].yum = 20;
		Debug.Log("bar JSON (after mod): "+bar.ToJSONString());

	}
	

}
