/*
 * Holds a configurable neural network as bytes in an AttributeReader; the constructors load it
 * from a stream, bytes or a tree, or build a fresh tree from a config string whose type, layers
 * and thresholds drive every later step. Input writes a vector into the stored receptor neurons in
 * place, so it must come before Run. Run and Learn each read the whole store into a tree, work on
 * the in-memory neurons by network type, and then rebuild netStore from that tree. Outputs,
 * weights and recurrent context therefore last only through that rebuild. The Get methods copy
 * stored layers, neurons and weights into display nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
public partial class TORRORIO
{		
	/* class NeuralNet ------------------------------------------------------------------------------------ */		
	public sealed partial class NeuralNet
	{		
		/// <summary>
		/// This is the network's only state; Run and Learn replace it with a store rebuilt from the
		/// tree they changed.
		/// </summary>
		AttributeReader netStore;
		/// <summary>
		/// Seeding from the current millisecond allows at most 1000 distinct seeds. The generator
		/// drives the initial weights and the update order of AM and BAM.
		/// </summary>
		Random random=new Random(DateTime.Now.Millisecond);
		/// <summary>
		/// Every AttributeReader built here from a tree gets this mode.
		/// </summary>
		UInt16 modeNN=0x1111;

		// *** NN ***		
		public NeuralNet(AStream As)
		{
			// Each constructor rethrows any failure as a plain Exception whose message names the
			// constructor's form; the original exception type is not kept.
			try
			{
				netStore=new AttributeReader(As);
			}
			catch(Exception ee){throw new Exception("Error NN(As) "+ee.Message);}
		}
		public NeuralNet(byte[] ba)
		{
			try
			{
				netStore=new AttributeReader(ba);
			}
			catch(Exception ee){throw new Exception("Error NN(ba) "+ee.Message);}
		}
		public NeuralNet(TreeNode C)
		{
			try
			{
				netStore=new AttributeReader(C,modeNN);
			}
			catch(Exception ee){throw new Exception("Error NN(C) "+ee.Message);}
		}
		public NeuralNet(string config)
		{
			try
			{
				netStore=new AttributeReader(CreateNN(config),modeNN);
			}
			catch(Exception ee){throw new Exception("Error NN(config) "+ee.Message);}
		}
		// NN=>config
		public string					Config	{get{try{return netStore.Read_text(0);}catch(Exception ee){throw new Exception("Error NN.Config "+ee.Message);}}}
		// mode NN
		public UInt16					Mode	{get{return modeNN;}}
		// NN=>bytes
		public byte[]					StoredBytes		{get{try{return netStore.ToByteArray();}catch(Exception ee){throw new Exception("Error NN.CKB "+ee.Message);}}}	
		// Тип нейронной сети: AM BAM FFN RBF SOFM SOFMG CNV RMLP SRN
		public string 					TypeNN	{get{try{return GetTypeConfig(Config);}catch(Exception ee){throw new Exception("Error NN.TypeNN "+ee.Message);}}}
		// форма рецетора входного вектора			{s=sigmoida,S=sigmoida'2-1,_=нет,~=+-0,x=ограничение,t=[гипербалитангенс],G=Gaussian функция}
		public string					ReceptorForm	{get{try{return GetReceptorFormConfig(Config);}catch(Exception ee){throw new Exception("Error NN.ReceptorForm "+ee.Message);}}}
		// форма эффектора выходного вектора
		public string					EffectorForm	{get{try{return GetEffectorFormConfig(Config);}catch(Exception ee){throw new Exception("Error NN.EffectorForm "+ee.Message);}}}
		// формат threshold слоя
		public string GetLayerForm(int layer)
		{
			// Config is re-read from the store and re-split on every call. layer indexes the split
			// list, where 0 is the receptor layer.
			List<string> LstSlayers=SplitConfig(Config);
			string sThreshold=GetFormConfig(LstSlayers[layer]);
			return sThreshold;
		}
		
		// NN=>LstLayer
		public TreeNode GetLstLayer()
		{
			TreeNode Clayer=new TreeNode(){text=Config,Kind="LstLayer"};
			TreeNode Clayers=netStore.GetLstLayer();
			// Only the layer count is read, and each Layer child holds just its index as text.
			for(int i=0;i<Clayers.LstC.Count;i++) {Clayer.Child=new TreeNode(){text=i.ToString(),Kind="Layer"};}
			return Clayer;
		}
		// NN=>Layer=>LstNeuron
		public TreeNode GetLstNeuron(int layer)
		{
			TreeNode Clayer=new TreeNode(){text=layer.ToString(),Kind="LstNeuron"};
			TreeNode Cneurons=netStore.GetLstAneuron(layer);
			// Each neuron's first leaf, found at its Position2, supplies the input, output, sigma
			// and temperature copied into text children.
			for(int i=0;i<Cneurons.LstA.Count;i++){TreeNode Cneuron=new TreeNode(){text=i.ToString(),Kind="Neuron",Theme=layer.ToString()};TreeNode Clst=netStore.GetLstL(Cneurons.LstA[i].Position2);Cneuron.Text(TreeNode.FromSingle(Clst.LstL[0].input),"input");Cneuron.Text(TreeNode.FromSingle(Clst.LstL[0].output),"output");Cneuron.Text(TreeNode.FromSingle(Clst.LstL[0].sigma),"sigma");Cneuron.Text(TreeNode.FromSingle(Clst.LstL[0].Temperature),"temp");Clayer.Child=Cneuron;}
			return Clayer;
		}
		// NN=>Layer=>neuron
		public TreeNode GetNeuron(int layer,int neuron)
		{
			TreeNode Clayer=netStore.GetLstA(netStore.GetLstC(0).LstC[layer].Id);
			TreeNode Cneuron=new TreeNode(){text=neuron.ToString(),Kind="Neuron",Theme=layer.ToString()};TreeNode Clst=netStore.GetLstL(Clayer.LstA[neuron].Position2);Cneuron.Text(TreeNode.FromSingle(Clst.LstL[0].input),"input");Cneuron.Text(TreeNode.FromSingle(Clst.LstL[0].output),"output");Cneuron.Text(TreeNode.FromSingle(Clst.LstL[0].sigma),"sigma");Cneuron.Text(TreeNode.FromSingle(Clst.LstL[0].Temperature),"temp");
			return Cneuron;
		}		
		// NN=>Layer=>LstLstRelation
		public TreeNode GetLstLstRelation(int layer,int neuron)
		{
			TreeNode ClstLstRelation=new TreeNode(){text=neuron.ToString(),Kind="LstLstRelation",Theme=layer.ToString()};
			// Each reference of the neuron is one set of relations. Its leaves, read at Position4,
			// give one Relation per weight with its weight and delta; Key2 names the set, Theme
			// the neuron and Label2 the layer.
			TreeNode Cneuron=netStore.GetLstR(netStore.GetLstA(netStore.GetLstC(0).LstC[layer].Id).LstA[neuron].Position2);
			for(int i_relation=0;i_relation<Cneuron.LstR.Count;i_relation++)
			{
				TreeNode ClstRelation=new TreeNode(){text=i_relation.ToString(),Kind="LstRelation",Theme=neuron.ToString(),Label2=layer.ToString()};
				TreeNode Clst=netStore.GetLstL(Cneuron.LstR[i_relation].Position4);
				for(int i=0;i<Clst.LstL.Count;i++){TreeNode Cr=new TreeNode(){text=i.ToString(),Kind="Relation",Key2=i_relation.ToString(),Theme=neuron.ToString(),Label2=layer.ToString()};Cr.Text(TORRORIO.TreeNode.FromSingle(Clst.LstL[i].weight),"weight");Cr.Text(TORRORIO.TreeNode.FromSingle(Clst.LstL[i].delta),"delta");ClstRelation.Child=Cr;}
				ClstLstRelation.Child=ClstRelation;
			}
			return ClstLstRelation;
		}

		// *** NN ***

 TreeNode CreateNN(string config)
{
try
{
// The tree's text keeps the config, which the run and learning code parse again for each layer's
// threshold and form.
TreeNode Cnn=new TreeNode(){text=config};
CreateLayers(Cnn);
string TypeNN=GetTypeConfig(config);
// AM links one layer to itself and BAM links the two layers both ways, with zero weights that
// learning fills in. The layered types get random weights between each pair of adjacent layers;
// SRN's hidden layer, and every hidden layer of RMLP, also gets a second set of weights on each
// neuron from its own layer's previous outputs (the context). CNV links a layer of form WxHfD by
// one kernel per map, kept as the last reference of the map's first neuron, and a layer with no
// form fully, as FFN.
if(TypeNN=="AM")					{CreateLink(0,false,Cnn);}
else if((TypeNN=="BAM"))			{CreateLink(0,1,false,Cnn);CreateLink(1,0,false,Cnn);}
else if(TypeNN=="SOFM"||TypeNN=="SOFMG"||TypeNN=="FFN"||TypeNN=="RBF") {CreateLink(Cnn);}
else if(TypeNN=="SRN"||TypeNN=="RMLP") {CreateLink(Cnn);int last=TypeNN=="SRN"?Math.Min(2,Cnn.LstC.Count-1):Cnn.LstC.Count-1;for(int m=1;m<last;m++){CreateLink(m,m,true,Cnn);}}
else if(TypeNN=="CNV") {CreateConvolution(Cnn);}
// A type not named above gets layers with no links, and Run and Learn then reject it.
return Cnn;
}catch(Exception ee){throw new Exception("Error NN.CreateNN "+ee.Message);}	
}		
 void CreateLayers(TreeNode Cnn)
{
try
{
foreach(string s in SplitConfig(Cnn.text))
{
TreeNode Cl=new TreeNode();Cnn.Child=Cl;
int count=GetCountConfig(s);
for(int i=0;i<count;i++) 
{
// The layer gets one neuron per count from its config entry. Each neuron has a single leaf of four
// zeros, the leaf from which GetLstNeuron reads input, output, sigma and temperature.
Cl.Alias=new TreeNode.Neuron(){AddLeaf=new TreeNode.ListNode(){Payload=new List<float>(new float[]{0,0,0,0})}};
}
}
}catch(Exception ee){throw new Exception("Error CreateLayers "+ee.Message);}
}
 void CreateLink(TreeNode Cnn)
{
List<TreeNode> LstCl=Cnn.LstC;
for(int m=0;m<LstCl.Count-1;m++)
{
// In a net of n layers, every layer but the last gets References[0] pointing to the next layer.
CreateLink(m,m+1,true,Cnn);
}
}
 void CreateLink(int layer,bool fRandomWeight,TreeNode Cnn)
{
List<TreeNode.Neuron> LstA=Cnn.LstC[layer].LstA;
int clstL=LstA.Count-1;
// Self links skip the neuron itself, so each neuron gets Count-1 weights. Entry k means neuron k
// when k is below the neuron's own index, and neuron k+1 otherwise. With 4 neurons, neuron 1 holds
// weights to neurons 0, 2 and 3; RunAM and LearnAM rely on this mapping.
foreach(TreeNode.Neuron aa in LstA){TreeNode.RawAttribute ar=new TreeNode.RawAttribute();aa.AddReference=ar;for(int i=0;i<clstL;i++){ar.AddLeaf=new TreeNode.ListNode(){Payload=new List<float>(new float[]{CreateWeight(fRandomWeight),0f})};}}
}
 void CreateLink(int layer_src,int layer_dest,bool fRandomWeight,TreeNode Cnn)
{
List<TreeNode.Neuron> l_src=Cnn.LstC[layer_src].LstA;
int count_dest=Cnn.LstC[layer_dest].LstA.Count;
// Weight i of each source neuron goes to neuron i of layer_dest, and each leaf holds the weight
// and a zero. When both layers are the same, this adds a second reference that includes the neuron
// itself, which RunStep reads as References[1].
foreach(TreeNode.Neuron aa in l_src){TreeNode.RawAttribute ar=new TreeNode.RawAttribute();aa.AddReference=ar;for(int i=0;i<count_dest;i++){ar.AddLeaf=new TreeNode.ListNode(){Payload=new List<float>(new float[]{CreateWeight(fRandomWeight),0f})};}}
}
		
 void CreateConvolution(TreeNode Cnn)
{
// Forward links are added first so that each kernel, added below, is the last reference of its
// map's first neuron, which is where Kernel looks for it.
for(int m=0;m<Cnn.LstC.Count-1;m++){if(!IsConvolution(Cnn.text,m+1)){CreateLink(m,m+1,true,Cnn);}}
for(int m=1;m<Cnn.LstC.Count;m++)
{
if(!IsConvolution(Cnn.text,m)){continue;}
List<int> p=GetWHDConfig(Cnn.text,m-1),c=GetWHDConfig(Cnn.text,m);
// A 6x6x1 layer before a 4x4x2 one gives 3*3*1 = 9 weights per kernel. There are 2 kernels, held
// by neurons 0 and 16.
int size=(p[0]-c[0]+1)*(p[1]-c[1]+1)*p[2];
for(int d=0;d<c[2];d++){TreeNode.RawAttribute ar=new TreeNode.RawAttribute();Cnn.LstC[m].LstA[d*c[0]*c[1]].AddReference=ar;for(int i=0;i<size;i++){ar.AddLeaf=new TreeNode.ListNode(){Payload=new List<float>(new float[]{CreateWeight(true),0f})};}}
}
}
		// A layer (not the receptors) whose form is WxHfD holds D maps of W x H neurons linked by kernels.
		static bool IsConvolution(string config,int layer)
		{
string form=layer>0?GetFormConfig(config,layer):null;
return form!=null&&form.Contains("x")&&form.Contains("f");
}
		// The kernel of the map that holds neuron n of a convolution layer of form whd.
		static TreeNode.RawAttribute Kernel(List<TreeNode.Neuron> LstAneuron,int n,List<int> whd)
		{
// Integer division rounds n down to the first neuron of its map: with 4x4 maps, n = 21 gives
// 21/16*16 = 16.
TreeNode.Neuron first=LstAneuron[n/(whd[0]*whd[1])*whd[0]*whd[1]];
return first.References[first.References.Count-1];
}
		// Visits each neuron n of a convolution layer of form c with each element e of its map's kernel
		// and the neuron p of the previous layer (form p) under that element: the kernel spans
		// (p width - c width + 1) x (p height - c height + 1) over all the previous maps.
		static void ForWindow(List<int> p,List<int> c,Action<int,int,int> visit)
		{
int kw=p[0]-c[0]+1,kh=p[1]-c[1]+1;
// n, e and p are row-major indexes into the maps, the kernel and the previous maps. For a 6x6x1
// layer before a 4x4x2 one, d = 1, y = x = 0 and ky = kx = 2 visit n = 16, e = 8 and p = 14.
for(int d=0;d<c[2];d++)for(int y=0;y<c[1];y++)for(int x=0;x<c[0];x++)
for(int pd=0;pd<p[2];pd++)for(int ky=0;ky<kh;ky++)for(int kx=0;kx<kw;kx++)
{visit((d*c[1]+y)*c[0]+x,(pd*kh+ky)*kw+kx,(pd*p[1]+y+ky)*p[0]+x+kx);}
}
 float CreateWeight(bool fRandomWeight)
{
// Bit 3 of Next picks the sign and NextDouble()/3.3 the size, so random weights lie between about
// -0.303 and 0.303.
if(fRandomWeight){if((random.Next()&0x008)==0)return (float)((random.NextDouble())/3.3);else return (float)((random.NextDouble())/-3.3);}
else return 0;
}		
	
Single Threshold(Single input,string threshold)
{
if(threshold==null) {throw new Exception("Error NN.Threshold: threshold == null");}
// Exact names are tested before the Contains tests, because "sgn" holds an 's' and would otherwise
// be read as a scaled sigmoid. Examples: "2s" gives 1/(1+e^(-2x)), "1.7t0.66" gives
// 1.7*tanh(0.66x), "x1" caps input at 1, "-1x" floors it at -1, and "-1x1" clamps it to [-1,1]. A
// bare number such as "0.5" is a step: 0 below it, 1 at or above.
if(threshold=="s"){return (Single)1/((Single)1+(Single)(Math.Exp(-input)));}
else if(threshold=="PLF"){if(input>=0.5){return (Single)1;} else if(input<=-0.5){return (Single)0;} else {return (Single)input;}}
else if(threshold=="_"){return (Single)input;}
else if(threshold=="sgn"){if(input<0){return (Single)(-1);} else if(input>0){return (Single)1;} else {return (Single)0;}}
else if(threshold=="S"){return (Single)(2/((Single)1+(Single)Math.Exp(-input)))-1;}
else if(threshold=="t"){return (Single)Math.Tanh(input);}
else if(threshold=="G"){return (Single)Math.Exp(-(input*input));}
else if(threshold.Contains("s")){return (Single)1/((Single)1+(Single)Math.Exp(-(TORRORIO.TreeNode.ToSingle(threshold.Replace("s",null))*input)));}
else if(threshold.Contains("t")){return (Single)(TORRORIO.TreeNode.ToSingle(threshold.Split(new char[]{'t'})[0])*Math.Tanh(TORRORIO.TreeNode.ToSingle(threshold.Split(new char[]{'t'})[1])*input));}
else if(threshold.Contains("x")){if(threshold.Substring(0,1)=="x"){Single xBound=TORRORIO.TreeNode.ToSingle(threshold.Remove(0,1));if(input>xBound) return xBound; else return input;} else if(threshold.LastIndexOf('x')==threshold.Length-1){Single xBound=TORRORIO.TreeNode.ToSingle(threshold.Remove(threshold.LastIndexOf('x'),1));if(input<xBound) return xBound; else return input;} else {Single xBoundNeg=TORRORIO.TreeNode.ToSingle(threshold.Split(new char[]{'x'})[0]);Single xBoundPos=TORRORIO.TreeNode.ToSingle(threshold.Split(new char[]{'x'})[1]);if(input<xBoundNeg) return xBoundNeg; else if(input>xBoundPos) return xBoundPos; else return input;}}
else{if(input<TORRORIO.TreeNode.ToSingle(threshold)){return (Single)0;} else {return (Single)1;}}
}
		
Single Sigma(Single output,Single error,string threshold)
{
if(threshold==null) {throw new Exception("Error NN.Sigma: threshold == null");}
// Each named form multiplies error by its derivative written in terms of the output. For "atb"
// this is error*(b/a)*(a-o)*(a+o), so a = 1.7, b = 0.66 and o = 0 multiply the error by 1.122.
// Other forms return error unchanged.
if(threshold=="s"){return (Single)(error*output*((Single)1-output));}
else if(threshold=="S"){return (Single)(error*0.5*((Single)1+output)*((Single)1-output));}
else if(threshold=="t"){return (Single)(error*((Single)1-output)*((Single)1+output));}
else if(threshold.Contains("s")){return (Single)(TORRORIO.TreeNode.ToSingle(threshold.Replace("s",null))*error*output*((Single)1-output));}
else if(threshold.Contains("t")){Single a=TORRORIO.TreeNode.ToSingle(threshold.Split(new char[]{'t'})[0]);Single b=TORRORIO.TreeNode.ToSingle(threshold.Split(new char[]{'t'})[1]);return (Single)(error*(b/a)*(a-output)*(a+output));}
else{return error;}
}
		
public void Input(List<float> vector)
{try{if(vector==null){throw new Exception("Error NN.Input vector == null");}
// The type picks the vector preparation: AM and BAM vectors go through ToAMVector, and every type
// then fills layer 0.
string sTypeNN=GetTypeConfig(Config);
switch(sTypeNN)
{
case "AM":	ToAMVector(vector);		break;
case "BAM":	ToAMVector(vector);		break;
}
Input(0,vector);
}catch(Exception ee){throw new Exception("Error NN.Input "+ee.Message);}}
		
		void Input(int layer,List<float> vector)
{
string layerConfig=GetLayerConfig(Config,layer);
string thresholdLayer=GetThresholdConfig(layerConfig);
TreeNode Cneurons=netStore.GetLstAneuron(layer);
Input(Cneurons,thresholdLayer,vector);
}
void Input(TreeNode ClstA,string threshold,List<float> vector)
{
for(int i=0;i<ClstA.LstA.Count;i++)
{
Single input=0;
// Neurons beyond the vector's length get 0 and extra entries are ignored, so a two-entry vector
// for a three-neuron layer gives inputs v0, v1 and 0.
if(i<vector.Count) input=vector[i];
// The neuron's first leaf takes the input and its thresholded output and is written back at
// Position3, so the next Run's ReadTree sees them.
TreeNode Cein=netStore.GetLstL(ClstA.LstA[i].Position2);
Cein.LstL[0].input=input;Cein.LstL[0].output=Threshold(input,threshold);
netStore.RewriteL(Cein.LstL[0].Position3,Cein.LstL[0].Payload as List<float>);
}
}
void Input(TreeNode Cnn,int layer,List<float> vector)
{
string layerConfig=GetLayerConfig(Cnn.text,layer);
string thresholdLayer=GetThresholdConfig(layerConfig);
// This tree form, used by learning, changes only the in-memory neurons and pads the vector the
// same way.
Input(Cnn.LstC[layer].LstA,thresholdLayer,vector);
}
void Input(List<TreeNode.Neuron> LstAneuron,string threshold,List<float> vector)
{
for(int i=0;i<LstAneuron.Count;i++)
{
Single input=0;
if(i<vector.Count){input=vector[i];}
LstAneuron[i].input=input;
LstAneuron[i].output=Threshold(input,threshold);
}
}
		
 public void Run()
{
try
{
string typeNN=TypeNN;
TreeNode Cnn=netStore.ReadTree();
switch(typeNN)
{
case "AM":	RunAM(Cnn);	break;
case "BAM":	RunBAM(Cnn);	break;
case "FFN":	RunFFN(Cnn);	break;
case "SOFM":	RunSOFM(Cnn);	break;
case "SOFMG":	RunSOFMG(Cnn);	break;
case "RBF":	RunRBF(Cnn);	break;
case "RMLP":	RunRMLP(Cnn);	break;
case "CNV":	RunCNV(Cnn);	break;
case "SRN":	RunSRN(Cnn);	break;
default: 		throw new Exception("Error typeNN="+typeNN);
}
// Rebuilding the store is what keeps the new outputs, and the context SRN saves in Temperature,
// for the next call. An exception before this point leaves netStore as it was.
netStore=new AttributeReader(Cnn,modeNN);

}catch(Exception ee){throw new Exception("Error NN.Run "+ee.Message);}
}		
		void RunAM(TreeNode Cnn)
{
string threshold=GetThresholdConfig(GetLayerConfig(Cnn.text,0));
List<TreeNode.Neuron> Laa=Cnn.LstC[0].LstA;
// Neurons update one at a time in random order, 100 times the layer size per epoch, for at most 10
// epochs.
for(int count_epoch=0;count_epoch<10;count_epoch++)
{
for(int iter=0;iter<Laa.Count*100;iter++)
{
int pos=random.Next(0,Laa.Count);
TreeNode.Neuron aa=Laa[pos];aa.input=0;
// Each other neuron's weight to pos is found by the self-skipping mapping: entry pos-1 for a
// neuron below pos, entry pos for one above it.
int index=0;foreach(TreeNode.Neuron a in Laa){if(pos>index){aa.input+=a.References[0].Weight(pos-1)*a.output;}else if(pos<index){aa.input+=a.References[0].Weight(pos)*a.output;}index++;}
aa.Temperature=aa.output;
aa.output=Threshold(aa.input,threshold);
}
// The loop stops early once every neuron's output equals the value saved in Temperature before
// that neuron's latest update.
bool fNew=true;foreach(TreeNode.Neuron a in Laa){if(a.output!=a.Temperature){fNew=false;break;}}if(fNew){break;}
}
}
		void RunBAM(TreeNode Cnn)
{
string threshold1=GetThresholdConfig(GetLayerConfig(Cnn.text,0));
List<TreeNode.Neuron> LstAneuron1=Cnn.LstC[0].LstA;
string threshold2=GetThresholdConfig(GetLayerConfig(Cnn.text,1));
List<TreeNode.Neuron> LstAneuron2=Cnn.LstC[1].LstA;
// Three settling passes run in turn, each like RunAM's: layer 1 from layer 0, then layer 0 from
// layer 1, then layer 1 again. Neuron i reads weight i of every neuron in the other layer.
for(int count_epoch1=0;count_epoch1<10;count_epoch1++)
{
for(int iter=0;iter<LstAneuron2.Count*100;iter++)
{
int i=random.Next(0,LstAneuron2.Count);
TreeNode.Neuron aa=LstAneuron2[i];aa.input=0;
foreach(TreeNode.Neuron a in LstAneuron1){aa.input+=a.References[0].Weight(i)*a.output;}
aa.Temperature=aa.output;
aa.output=Threshold(aa.input,threshold2);
}
bool fNew=true;foreach(TreeNode.Neuron a in LstAneuron2){if(a.output!=a.Temperature){fNew=false;break;}}if(fNew){break;}
}for(int count_epoch2=0;count_epoch2<10;count_epoch2++)
{
for(int iter=0;iter<LstAneuron1.Count*100;iter++)
{
int i=random.Next(0,LstAneuron1.Count);
TreeNode.Neuron aa=LstAneuron1[i];aa.input=0;
foreach(TreeNode.Neuron a in LstAneuron2){aa.input+=a.References[0].Weight(i)*a.output;}
aa.Temperature=aa.output;
aa.output=Threshold(aa.input,threshold1);
}
bool fNew=true;foreach(TreeNode.Neuron a in LstAneuron1){if(a.output!=a.Temperature){fNew=false;break;}}if(fNew){break;}
}for(int count_epoch3=0;count_epoch3<10;count_epoch3++)
{
for(int iter=0;iter<LstAneuron2.Count*100;iter++)
{
int i=random.Next(0,LstAneuron2.Count);
TreeNode.Neuron aa=LstAneuron2[i];aa.input=0;
foreach(TreeNode.Neuron a in LstAneuron1){aa.input+=a.References[0].Weight(i)*a.output;}
aa.Temperature=aa.output;
aa.output=Threshold(aa.input,threshold2);
}
bool fNew=true;foreach(TreeNode.Neuron a in LstAneuron2){if(a.output!=a.Temperature){fNew=false;break;}}if(fNew){break;}
}
}
		void RunFFN(TreeNode Cnn)
		{
List<string> LstThreshold=new List<string>();
List<List<TreeNode.Neuron>> LstLstAneuron=new List<List<TreeNode.Neuron>>();
Layers(Cnn,LstThreshold,LstLstAneuron);
RunFFN(LstThreshold,LstLstAneuron);
}
		void RunFFN(List<string> LstThreshold,List<List<TreeNode.Neuron>> LstLstAneuron)
		{
// For each step the next layer's inputs are zeroed, every neuron adds output times weight i to
// next neuron i, and the next layer's threshold is applied. LstThreshold[m+1] must line up with
// LstLstAneuron[m+1].
for(int m=0;m<LstLstAneuron.Count-1;m++)
{
foreach(TreeNode.Neuron aa in LstLstAneuron[m+1]){aa.input=0;}
foreach(TreeNode.Neuron aa in LstLstAneuron[m])		{for(int i=0;i<aa.References[0].Leaves.Count;i++){LstLstAneuron[m+1][i].input+=aa.output*aa.References[0].Weight(i);}}
foreach(TreeNode.Neuron aa in LstLstAneuron[m+1])	{aa.output=Threshold(aa.input,LstThreshold[m+1]);}
}
}	
		// Each layer's threshold and its neurons, as the runs and the learning walk them.
		void Layers(TreeNode Cnn,List<string> LstThreshold,List<List<TreeNode.Neuron>> LstLstAneuron)
		{
for(int i=0;i<Cnn.LstC.Count;i++)
{
LstThreshold.Add(GetThresholdConfig(GetLayerConfig(Cnn.text,i)));
LstLstAneuron.Add(Cnn.LstC[i].LstA);
}
}
		void RunRBF(TreeNode Cnn)
		{
List<string> LstThreshold=new List<string>();
List<List<TreeNode.Neuron>> LstLstAneuron=new List<List<TreeNode.Neuron>>();
Layers(Cnn,LstThreshold,LstLstAneuron);
RunRBF(LstThreshold,LstLstAneuron);
}
		void RunRBF(List<string> LstThreshold,List<List<TreeNode.Neuron>> LstLstAneuron)
		{
// A hidden neuron's input is the distance from the receptors' outputs to its centre, the weights
// that come to it from the receptors; "G" then gives exp(-d²). The effectors sum as in RunFFN.
for(int j=0;j<LstLstAneuron[1].Count;j++){TreeNode.Neuron aa=LstLstAneuron[1][j];aa.input=Distance(LstLstAneuron[0],j);aa.output=Threshold(aa.input,LstThreshold[1]);}
// Taking both lists from index 1 keeps thresholds aligned with layers, so layer 1's new outputs
// feed layer 2 onward; this needs at least two layers.
RunFFN(LstThreshold.GetRange(1,LstThreshold.Count-1),LstLstAneuron.GetRange(1,LstLstAneuron.Count-1));
}
		// Euclidean distance from the outputs of layer LstAsrc to the weights that they send to neuron j of the next layer.
		static Single Distance(List<TreeNode.Neuron> LstAsrc,int j)
		{
double sum=0;
// With outputs (1, 0) and weights (0, 0) the distance is 1, which "G" turns into e^-1, about
// 0.368.
foreach(TreeNode.Neuron a in LstAsrc){double d=a.output-a.References[0].Weight(j);sum+=d*d;}
return (Single)Math.Sqrt(sum);
}
		// The map neuron nearest to the input vector (the winner) outputs 1, the others 0.
		TreeNode RunSOFM(TreeNode Cnn)
		{
List<TreeNode.Neuron> LstAmap=Cnn.LstC[1].LstA;
int winner=0;
// The strict < keeps the lowest index among equal distances; Run discards the returned Winner
// node.
for(int j=0;j<LstAmap.Count;j++){LstAmap[j].input=Distance(Cnn.LstC[0].LstA,j);if(LstAmap[j].input<LstAmap[winner].input){winner=j;}}
for(int j=0;j<LstAmap.Count;j++){LstAmap[j].output=(j==winner)?1:0;}
return new TreeNode(){text=winner.ToString(),Kind="Winner"};
}
		void RunSOFMG(TreeNode Cnn)
		{
RunSOFM(Cnn);
}
		void RunRMLP(TreeNode Cnn)
		{
// RMLP and SRN differ only in which hidden layers got recurrent weights when the net was created.
RunSRN(Cnn);
}
		void RunCNV(TreeNode Cnn)
		{
List<string> LstThreshold=new List<string>();
List<List<TreeNode.Neuron>> LstLstAneuron=new List<List<TreeNode.Neuron>>();
Layers(Cnn,LstThreshold,LstLstAneuron);
// With recurrent false, no context is added and Temperature is neither read nor saved.
RunStep(Cnn.text,LstThreshold,LstLstAneuron,false);
}		
		// One step of the sequence; afterwards the hidden outputs become the context.
		void RunSRN(TreeNode Cnn)
		{
List<string> LstThreshold=new List<string>();
List<List<TreeNode.Neuron>> LstLstAneuron=new List<List<TreeNode.Neuron>>();
Layers(Cnn,LstThreshold,LstLstAneuron);
RunStep(Cnn.text,LstThreshold,LstLstAneuron,true);
SetContext(LstLstAneuron,true);
}		
		// Each layer from the one before: by its kernels (a convolution layer) or fully, as RunFFN;
		// in a recurrent step a neuron with a second set of weights also takes its layer's context,
		// the outputs of the step before, kept in Temperature.
		void RunStep(string config,List<string> LstThreshold,List<List<TreeNode.Neuron>> LstLstAneuron,bool recurrent)
		{
for(int m=0;m<LstLstAneuron.Count-1;m++)
{
List<TreeNode.Neuron> next=LstLstAneuron[m+1];
foreach(TreeNode.Neuron aa in next){aa.input=0;}
if(IsConvolution(config,m+1)){List<int> c=GetWHDConfig(config,m+1);ForWindow(GetWHDConfig(config,m),c,(n,e,p)=>{next[n].input+=Kernel(next,n,c).Weight(e)*LstLstAneuron[m][p].output;});}
else{foreach(TreeNode.Neuron aa in LstLstAneuron[m]){for(int i=0;i<aa.References[0].Leaves.Count;i++){next[i].input+=aa.output*aa.References[0].Weight(i);}}}
// This step does not change Temperature, so each neuron reads the previous step's outputs even
// though outputs are recomputed below. Entry k of References[1] is neuron k of the same layer.
if(recurrent){foreach(TreeNode.Neuron aa in next){if(aa.References.Count>1){for(int k=0;k<next.Count;k++){aa.input+=next[k].Temperature*aa.References[1].Weight(k);}}}}
foreach(TreeNode.Neuron aa in next){aa.output=Threshold(aa.input,LstThreshold[m+1]);}
}
}
		// The context of the recurrent hidden neurons becomes their outputs (keep) or 0.
		static void SetContext(List<List<TreeNode.Neuron>> LstLstAneuron,bool keep)
		{
// Only hidden layers, 1 to Count-2, that carry a second reference are touched; receptors and
// effectors keep their Temperature.
for(int m=1;m<LstLstAneuron.Count-1;m++){foreach(TreeNode.Neuron aa in LstLstAneuron[m]){if(aa.References.Count>1){aa.Temperature=keep?aa.output:0;}}}
}		
		
public void Learn(TreeNode CLearningSet)
{
try
{
string typeNN=TypeNN;
TreeNode Cnn=netStore.ReadTree();
switch(typeNN)
{
case "AM":	LearnAM(CLearningSet,Cnn);	break;
case "BAM":	LearnBAM(CLearningSet,Cnn);	break;
case "FFN":	LearnFFN(CLearningSet,Cnn);	break;
case "RBF":	LearnRBF(CLearningSet,Cnn);	break;
case "SRN":	LearnSRN(CLearningSet,Cnn);	break;
case "RMLP":	LearnRMLP(CLearningSet,Cnn);	break;
case "CNV":	LearnCNV(CLearningSet,Cnn);	break;
case "SOFM":	LearnSOFM(CLearningSet,Cnn);	break;
case "SOFMG":	LearnSOFMG(CLearningSet,Cnn);	break;
default:		throw new Exception("Error default:typeNN="+typeNN);
}
// As in Run, the learned weights persist only through this rebuild.
netStore=new AttributeReader(Cnn,modeNN);
}catch(Exception ee){throw new Exception("Error NN.Learning "+ee.Message);}
}		
		void LearnAM(TreeNode CLearningSet,TreeNode Cnn)
{
List<List<float>> LstLstVectorInput=GetLstVectorFloat(CLearningSet.Content("Input","LstV"));
foreach(List<float> lstVectorInput in LstLstVectorInput){ToAMVector(lstVectorInput);}
string threshold=GetThresholdConfig(GetLayerConfig(Cnn.text,0));
for(int v=0;v<LstLstVectorInput.Count;v++)
{
Input(Cnn,0,LstLstVectorInput[v]);
int count=0;
foreach(TreeNode.Neuron neuron in Cnn.LstC[0].LstA)
{
neuron.output=Threshold(neuron.input,threshold);
for(int i=0;i<neuron.References[0].Leaves.Count;i++)
{
// In this Hebbian step with the self-skipping mapping, weight i of neuron count pairs with vector
// entry i below count and entry i+1 from count on. So neuron 1 of 4 adds its output times entries
// 0, 2 and 3, and each vector needs an entry for every neuron.
if(count>i){neuron.References[0].AddWeight(i,neuron.output*LstLstVectorInput[v][i]);}
else {neuron.References[0].AddWeight(i,neuron.output*LstLstVectorInput[v][i+1]);}
}
count++;
}
}
}
		void LearnBAM(TreeNode CLearningSet,TreeNode Cnn)
{
List<List<float>> LstLstVectorInput=GetLstVectorFloat(CLearningSet.Content("Input","LstV"));
foreach(List<float> lstVectorInput in LstLstVectorInput){ToAMVector(lstVectorInput);}
List<List<float>> LstLstVectorOutput=GetLstVectorFloat(CLearningSet.Content("Output","LstV"));
foreach(List<float> lstVectorOutput in LstLstVectorOutput){ToAMVector(lstVectorOutput);}
string threshold1=GetThresholdConfig(GetLayerConfig(Cnn.text,0));
string threshold2=GetThresholdConfig(GetLayerConfig(Cnn.text,1));
for(int v=0;v<LstLstVectorInput.Count;v++)//train layer1
{
Input(Cnn,0,LstLstVectorInput[v]);
foreach(TreeNode.Neuron neuron in Cnn.LstC[0].LstA)
{
neuron.output=Threshold(neuron.input,threshold1);
// Input vector v is paired with output vector v, so both lists need the same count. Weight i of a
// layer-0 neuron grows by its output times entry i of the output vector.
for(int i=0;i<neuron.References[0].Leaves.Count;i++){neuron.References[0].AddWeight(i,(neuron.output*LstLstVectorOutput[v][i]));}
}
}
for(int v=0;v<LstLstVectorOutput.Count;v++)//train layer2
{
Input(Cnn,1,LstLstVectorOutput[v]);
foreach(TreeNode.Neuron neuron in Cnn.LstC[1].LstA)
{
neuron.output=Threshold(neuron.input,threshold2);
// The reverse links learn the same products from the other side: layer-1 outputs times
// input-vector entries.
for(int i=0;i<neuron.References[0].Leaves.Count;i++){neuron.References[0].AddWeight(i,(neuron.output*LstLstVectorInput[v][i]));}
}
}
}
	}
}
