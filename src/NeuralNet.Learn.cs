using System.Collections.Generic;
using System.Text;
using System;
using Neuron = TORRORIO.TreeNode.Neuron;
using ListNode = TORRORIO.TreeNode.ListNode;

public partial class TORRORIO {
    public sealed partial class NeuralNet {
        #region Learn
        //----------------------------------------- Learn ------------------------------
        //------- Learn FFN --------------------------
        private void LearnFFN(TreeNode CLearningSet, TreeNode Cnn) {
            // Reads the training parameters as text from the learning-set node, so a missing or
            // non-numeric entry throws before any training starts.
            int epoch = Convert.ToInt32(CLearningSet.Text("epoch")); // количество эпох
            float norm = TreeNode.ToSingle(CLearningSet.Text("norm")); // норма обучения
            float converge = TreeNode.ToSingle(CLearningSet.Text("converge")); // порог сходимости
            float alfa = TreeNode.ToSingle(CLearningSet.Text("alfa")); // инерционность
            // maxCount bounds the passes over one vector; a vector stops early once every output
            // is within converge.
            int maxCount = Convert.ToInt32(CLearningSet.Text("maxCount")); // количество итераций на один вектор на эпоху

            // Each list holds one vector per entry, and the input and output sets are paired by
            // index, so both must have the same number of vectors.
            List<List<float>> vectorInput = GetLstVectorFloat(CLearningSet.Content("Input", "LstV"));  //обучающая выборка входных векторов
            List<List<float>> vectorOutput= GetLstVectorFloat(CLearningSet.Content("Output", "LstV")); //обучающая выборка выходных векторов

            // Parallel lists indexed by layer: lstThreshold[n] and lstLstA[n] always describe the
            // same layer of Cnn.
            List<string> lstThreshold = new List<string>(); //список пороговых функций сигмоидных слоёв
            List<List<Neuron>> lstLstA = new List<List<Neuron>>();   //список аксонов сигмоидных слоёв
            for (int nLayer = 0; nLayer < Cnn.LstC.Count; nLayer++) { //для всех слоёв
                // Each layer's threshold is parsed from the network config string, which must
                // therefore have at least as many '-' separated layers as Cnn has children.
                lstThreshold.Add(GetThresholdConfig(GetLayerConfig(Cnn.text, nLayer))); //пороговая функция текущего слоя           
                lstLstA.Add(Cnn.LstC[nLayer].LstA); //список аксонов текущего слоя                
            }

            // The last layer is the effector layer; its outputs are compared with the target
            // vector.
            List<Neuron> lstAEffector = lstLstA[lstLstA.Count - 1]; //список актонов эффекторного слоя            
            string thresholdEffector = lstThreshold[lstThreshold.Count - 1]; //пороговая функция эффекторного слоя

            for (int nEpoch = 1; nEpoch <= epoch; nEpoch++) { //от первой до последддней эпохи
                for (int nVector = 0; nVector < vectorInput.Count; nVector++) { //от первого до последнего вектора
                    for (int count = 0; count < maxCount; count++) { //от нуля до maxCount
                        // Starts true on each pass and is cleared by any output whose error exceeds
                        // converge, so it stays true only when all outputs match.
                        bool end = true;  //признак достижения сходимости для всех выходов 
                        // The input layer is set from the vector before every pass, because RunFFN
                        // recomputes all later layers from it.
                        Input(lstLstA[0], lstThreshold[0], vectorInput[nVector]); // Пуск активации первого слоя. По заданной сигнальной функции настраиваем значения аксонов  
                        RunFFN(lstThreshold, lstLstA);// Активация нейронной сети                        
                                               
                        // The effector layer's neuron count must not exceed the length of each
                        // output vector, or indexing throws.
                        for (int i = 0; i < lstAEffector.Count; i++) {  //сравнение реального выхода с запланированным
                            float delta = (vectorOutput[nVector][i] - lstAEffector[i].output);  //ошибка выхода для вектора на выходе сети                          
                            if (Math.Abs(delta) > converge)  //если ошибка больше порога сходимости корректируем веса
                                end = false;
                            // The effector sigma is computed even when the error is within
                            // converge, so weights still move slightly on a converged output.
                            lstAEffector[i].sigma = Sigma(lstAEffector[i].output, delta, thresholdEffector);  //коррекция ошибки для эффекторного слоя                          
                        }
                        // Backward pass from the second-to-last layer down to layer 0; each layer
                        // needs the sigma of the layer above it, so this order cannot be reversed.
                        for (int layer = lstLstA.Count - 2; layer >= 0; layer--)  // расчет ошибки для скрытых слоев
                            foreach (Neuron axon in lstLstA[layer]) {
                                // Only References[0] is used, and Leaf i is assumed to match
                                // neuron i of the next layer.
                                if (axon.References.Count > 0) {
                                    float sumDelta = 0;
                                    for (int i = 0; i < axon.References[0].Leaves.Count; i++)  //список связей для текущего аксона
                                        sumDelta += lstLstA[layer + 1][i].sigma * axon.References[0].Weight(i);
                                    axon.sigma = Sigma(axon.output, sumDelta, lstThreshold[layer]);
                                }
                            }
                        // Weight updates run only after every sigma is known, so the backward pass
                        // sees the old weights.
                        for (int curLayerAxon = 0; curLayerAxon < lstLstA.Count - 1; curLayerAxon++) { //перебор всех слоев
                            foreach (Neuron axon in lstLstA[curLayerAxon]) { //перебор всех аксонов текущего слоя.                            
                                if (axon.References.Count > 0) { //если есть дендриты
                                    for (int i = 0; i < axon.References[0].Leaves.Count; i++) {  //от нуля до количества аксонов в предыдущих слоях
                                        // The first pass for a vector uses no momentum term; later
                                        // passes add alfa times the previous delta, for example
                                        // norm 0.1, sigma 0.5, output 1, alfa 0.9 and an old delta
                                        // 0.02 give 0.05 + 0.018 = 0.068.
                                        if (count == 0) { //первыя итерация для вектора
                                            axon.References[0].SetDelta(i, norm * lstLstA[curLayerAxon + 1][i].sigma * axon.output);
                                        } else { //нефёрвые итерации
                                            axon.References[0].SetDelta(i, norm * lstLstA[curLayerAxon + 1][i].sigma * axon.output + alfa * axon.References[0].Delta(i));
                                        }
                                        // The delta just stored is added to the weight and is also
                                        // kept as the momentum term for the next pass.
                                        axon.References[0].AddWeight(i, axon.References[0].Delta(i));  //корректирем веса
                                    }
                                }
                            }
                        }
                        // The convergence check happens after the weights were already updated in
                        // this pass.
                        if (end)
                            break;
                    }
                }
            }
        }
        //------ Learn SRN ------------------------
        private void LearnSRN(TreeNode CLearningSet, TreeNode Cnn) {
            LearnSteps(CLearningSet, Cnn, true);
        }
        //------ Learn RMLP -----------------------
        private void LearnRMLP(TreeNode CLearningSet, TreeNode Cnn) {
            LearnSteps(CLearningSet, Cnn, true);
        }
        //------ Learn CNV ------------------------
        private void LearnCNV(TreeNode CLearningSet, TreeNode Cnn) {
            LearnSteps(CLearningSet, Cnn, false);
        }
        // Back-propagation as in LearnFFN over the links that RunStep uses: full links, the shared
        // kernels of convolution layers (a kernel's correction summed over all the neurons of its
        // map) and, in a recurrent net, the context taken as extra inputs of its hidden layers, one
        // step back. The vectors are a sequence in their order; the context starts at 0 on each pass
        // and is left at 0 for the next run.
        private void LearnSteps(TreeNode CLearningSet, TreeNode Cnn, bool recurrent) {
            int epoch = Convert.ToInt32(CLearningSet.Text("epoch")); // количество эпох
            float norm = TreeNode.ToSingle(CLearningSet.Text("norm")); // норма обучения
            float converge = TreeNode.ToSingle(CLearningSet.Text("converge")); // порог сходимости
            float alfa = TreeNode.ToSingle(CLearningSet.Text("alfa")); // инерционность
            int maxCount = Convert.ToInt32(CLearningSet.Text("maxCount")); // количество итераций на один вектор на эпоху
            List<List<float>> vectorInput = GetLstVectorFloat(CLearningSet.Content("Input", "LstV"));
            List<List<float>> vectorOutput = GetLstVectorFloat(CLearningSet.Content("Output", "LstV"));
            List<string> lstThreshold = new List<string>();
            List<List<Neuron>> lstLstA = new List<List<Neuron>>();
            Layers(Cnn, lstThreshold, lstLstA);
            List<Neuron> lstAEffector = lstLstA[lstLstA.Count - 1];
            for (int nEpoch = 1; nEpoch <= epoch; nEpoch++) {
                if (recurrent)
                    SetContext(lstLstA, false);
                for (int nVector = 0; nVector < vectorInput.Count; nVector++) {
                    for (int count = 0; count < maxCount; count++) {
                        Input(lstLstA[0], lstThreshold[0], vectorInput[nVector]);
                        RunStep(Cnn.text, lstThreshold, lstLstA, recurrent);
                        bool end = true;
                        for (int i = 0; i < lstAEffector.Count; i++) {
                            float delta = vectorOutput[nVector][i] - lstAEffector[i].output;
                            if (Math.Abs(delta) > converge)
                                end = false;
                            lstAEffector[i].sigma = Sigma(lstAEffector[i].output, delta, lstThreshold[lstThreshold.Count - 1]);
                        }
                        // Errors back through the links to the layer above, from the top down.
                        for (int layer = lstLstA.Count - 2; layer > 0; layer--) {
                            List<Neuron> next = lstLstA[layer + 1];
                            float[] sum = new float[lstLstA[layer].Count];
                            if (IsConvolution(Cnn.text, layer + 1)) {
                                List<int> c = GetWHDConfig(Cnn.text, layer + 1);
                                ForWindow(GetWHDConfig(Cnn.text, layer), c, (n, e, p) => sum[p] += next[n].sigma * Kernel(next, n, c).Weight(e));
                            } else {
                                for (int k = 0; k < sum.Length; k++)
                                    for (int i = 0; i < next.Count; i++)
                                        sum[k] += next[i].sigma * lstLstA[layer][k].References[0].Weight(i);
                            }
                            for (int k = 0; k < sum.Length; k++)
                                lstLstA[layer][k].sigma = Sigma(lstLstA[layer][k].output, sum[k], lstThreshold[layer]);
                        }
                        // Weight updates once every sigma is known, with momentum after the first pass.
                        for (int layer = 0; layer < lstLstA.Count - 1; layer++) {
                            List<Neuron> next = lstLstA[layer + 1];
                            if (IsConvolution(Cnn.text, layer + 1)) {
                                List<int> c = GetWHDConfig(Cnn.text, layer + 1);
                                Dictionary<TreeNode.RawAttribute, float[]> correction = new Dictionary<TreeNode.RawAttribute, float[]>();
                                ForWindow(GetWHDConfig(Cnn.text, layer), c, (n, e, p) => {
                                    TreeNode.RawAttribute kernel = Kernel(next, n, c);
                                    if (!correction.ContainsKey(kernel))
                                        correction[kernel] = new float[kernel.Leaves.Count];
                                    correction[kernel][e] += next[n].sigma * lstLstA[layer][p].output;
                                });
                                foreach (KeyValuePair<TreeNode.RawAttribute, float[]> kernel in correction)
                                    for (int e = 0; e < kernel.Value.Length; e++)
                                        Correct(kernel.Key, e, norm * kernel.Value[e], alfa, count == 0);
                            } else {
                                foreach (Neuron axon in lstLstA[layer])
                                    for (int i = 0; i < next.Count; i++)
                                        Correct(axon.References[0], i, norm * next[i].sigma * axon.output, alfa, count == 0);
                            }
                            if (recurrent)
                                foreach (Neuron axon in next)
                                    if (axon.References.Count > 1)
                                        for (int k = 0; k < next.Count; k++)
                                            Correct(axon.References[1], k, norm * axon.sigma * next[k].Temperature, alfa, count == 0);
                        }
                        if (end)
                            break;
                    }
                    if (recurrent)
                        SetContext(lstLstA, true);
                }
            }
            if (recurrent)
                SetContext(lstLstA, false);
        }
        // The weight i of R moves by the correction, plus alfa times its last move after a vector's first pass.
        private static void Correct(TreeNode.RawAttribute R, int i, float correction, float alfa, bool first) {
            R.SetDelta(i, first ? correction : correction + alfa * R.Delta(i));
            R.AddWeight(i, R.Delta(i));
        }
        //------ Learn RBF ------------------------
        private void LearnRBF(TreeNode CLearningSet, TreeNode Cnn) {
            int epoch = Convert.ToInt32(CLearningSet.Text("epoch")); // количество эпох
            float norm = TreeNode.ToSingle(CLearningSet.Text("norm")); // норма обучения
            float converge = TreeNode.ToSingle(CLearningSet.Text("converge")); // порог сходимости
            List<List<float>> vectorInput = GetLstVectorFloat(CLearningSet.Content("Input", "LstV"));
            List<List<float>> vectorOutput = GetLstVectorFloat(CLearningSet.Content("Output", "LstV"));
            List<string> lstThreshold = new List<string>();
            List<List<Neuron>> lstLstA = new List<List<Neuron>>();
            Layers(Cnn, lstThreshold, lstLstA);
            List<Neuron> lstAHidden = lstLstA[1], lstAEffector = lstLstA[2];
            for (int nEpoch = 1; nEpoch <= epoch; nEpoch++) {
                float error = 0; // сумма квадратов ошибок за эпоху
                for (int nVector = 0; nVector < vectorInput.Count; nVector++) {
                    Input(lstLstA[0], lstThreshold[0], vectorInput[nVector]);
                    // The nearest centre moves toward the input by norm.
                    int nearest = 0;
                    float nearestDistance = Distance(lstLstA[0], 0);
                    for (int j = 1; j < lstAHidden.Count; j++) {
                        float distance = Distance(lstLstA[0], j);
                        if (distance < nearestDistance) {
                            nearest = j;
                            nearestDistance = distance;
                        }
                    }
                    foreach (Neuron receptor in lstLstA[0])
                        receptor.References[0].AddWeight(nearest, norm * (receptor.output - receptor.References[0].Weight(nearest)));
                    // The hidden-to-effector weights learn by the delta rule.
                    RunRBF(lstThreshold, lstLstA);
                    for (int i = 0; i < lstAEffector.Count; i++) {
                        float delta = vectorOutput[nVector][i] - lstAEffector[i].output;
                        error += delta * delta;
                        foreach (Neuron hidden in lstAHidden)
                            hidden.References[0].AddWeight(i, norm * delta * hidden.output);
                    }
                }
                if (error < converge)
                    break;
            }
        }
        //------ Learn SOFM -----------------------
        private void LearnSOFM(TreeNode CLearningSet, TreeNode Cnn) {
            LearnMap(CLearningSet, Cnn, false);
        }
        //------ Learn SOFMG ----------------------
        private void LearnSOFMG(TreeNode CLearningSet, TreeNode Cnn) {
            LearnMap(CLearningSet, Cnn, true);
        }
        // Over epoch passes the rate falls from norm and the radius from half the grid's larger side
        // toward 0. For each vector the winner and its neighbours on the grid (neuron j at column
        // j % width, row j / width) move their weights toward the input: within the radius by the
        // rate (SOFM), or all by the rate times exp(-d²/(2r²)) (SOFMG, gaussian).
        private void LearnMap(TreeNode CLearningSet, TreeNode Cnn, bool gaussian) {
            int epoch = Convert.ToInt32(CLearningSet.Text("epoch"));
            float norm = TreeNode.ToSingle(CLearningSet.Text("norm"));
            List<List<float>> vectorInput = GetLstVectorFloat(CLearningSet.Content("Input", "LstV"));
            List<int> grid = GetWHDConfig(Cnn.text, 1);
            int width = grid[0];
            string threshold = GetThresholdConfig(GetLayerConfig(Cnn.text, 0));
            List<Neuron> lstAReceptor = Cnn.LstC[0].LstA;
            for (int nEpoch = 0; nEpoch < epoch; nEpoch++) {
                float part = 1 - (float)nEpoch / epoch;
                float rate = norm * part;
                float radius = Math.Max(grid[0], grid[1]) / 2f * part;
                foreach (List<float> vector in vectorInput) {
                    Input(lstAReceptor, threshold, vector);
                    int winner = Convert.ToInt32(RunSOFM(Cnn).text);
                    for (int j = 0; j < Cnn.LstC[1].LstA.Count; j++) {
                        float dx = j % width - winner % width, dy = j / width - winner / width;
                        float d2 = dx * dx + dy * dy;
                        float step = gaussian ? rate * (float)Math.Exp(-d2 / (2 * radius * radius)) : (d2 <= radius * radius ? rate : 0);
                        if (step != 0)
                            foreach (Neuron receptor in lstAReceptor)
                                receptor.References[0].AddWeight(j, step * (receptor.output - receptor.References[0].Weight(j)));
                    }
                }
            }
        }
        #endregion
        #region НС
        //----------------------------------- НС ---------------------------------
        //----------- NNOutput ---------------------


        //--------------------------------
        //наружу в дендрит активация с помощью сигнала пропорционального весу sum(axon*weigth)
        //внутри аксона нормализованная активация axon~[0,1]
        //внутри аксона степень активности-последовательные различные воздействия на один синапс или нескольких синапсов суммируются в одном аксоне
        //внутри аксона степень иннерционности-определяет степень изменения от одной минимальной итерации пропорциональна  lerarning rate
        //дельта-поправка весов после одной минимальной итерации

        public List<float> Output() {  //вывод значений выходных сигналов
            try {
                List<float> lst = new List<float>(); //возвращаемый список значений выходных сигналов

                // One value is read per effector neuron, through the node at the neuron's
                // Position2.
                TreeNode C = netStore.GetLstEffectorAneuron(); //эффекалорный слой 
                foreach (Neuron AL in C.LstA)  //для всех аксонов слоя
                    lst.Add(netStore.GetLstL(AL.Position2).LstL[0].output); //сохранить значение аксона
                return lst;
            } catch (Exception e) {
                // Any failure is rethrown as a plain Exception carrying only the message text, so
                // the original type and stack trace are dropped.
                throw new Exception("Error NN.Output " + e.Message);
            }
        }
        #endregion
        #region static метот
        //----------------------------------- static метод ----------------------------        

        //замена нулевых элементов вектора на -1
        public static void ToAMVector(List<float> vector) {
            // Changes the list in place; values that are not exactly zero are left unchanged.
            for (int i = 0; i < vector.Count; i++)
                if (vector[i] == 0)
                    vector[i] = -1;
        }
        //--------------- GetMin --------------------
        public static float GetMin(List<float> LstFloat) {
            // An empty list gives 0.
            float min = LstFloat.Count > 0 ? LstFloat[0] : 0;
            foreach (float f in LstFloat) {
                if (f < min)
                    min = f;
            }
            return min;
        }
        //--------------- GetMax --------------------
        public static float GetMax(List<float> LstFloat) {
            // An empty list gives 0.
            float max = LstFloat.Count > 0 ? LstFloat[0] : 0;
            foreach (float f in LstFloat) {
                if (f > max)
                    max = f;
            }
            return max;
        }

        //------------------------ Transpose -------------------
        public static List<float> Transpose(List<float> matrix, int row, int column) {  //транспонирование матриц
            // The matrix is stored row by row in one flat list; the list must hold at least
            // row*column items.
            if (matrix == null) //если пустой список
                return null;
            List<float> result = new List<float>();
            // Output is column by column; for example, row 2, column 3, [a,b,c,d,e,f] gives
            // [a,d,b,e,c,f].
            for (int j = 0; j < column; j++)
                for (int i = 0; i < row; i++)
                    result.Add(matrix[column * i + j]);

            return result;
        }
        //----------------------------------- GetLstVectorFloat ------------------------
        public static List<List<float>> GetLstVectorFloat(TreeNode CLstVector) { //преобразует клас LstVector в List<List<float>>
            List<List<float>> LstLstFloat = new List<List<float>>(); //возвращаемый список векторов
            //-------проверки--------
            if (CLstVector == null || CLstVector.LstL.Count == 0) //если пустой список векторов
                return LstLstFloat;
            // The vector length comes from the first item only, so every item must be at least
            // that long; an unknown payload type gives length 0 and an empty result.
            int count = 0; //длинна вектора   
            if (CLstVector.LstL[0].Payload is List<byte>) //если байтовый
                count = (CLstVector.LstL[0].Payload as List<byte>).Count; //длинна вектора байтового
            else if (CLstVector.LstL[0].Payload is List<ushort>) //если ushort
                count = (CLstVector.LstL[0].Payload as List<ushort>).Count; //длинна вектора ushort
            else if (CLstVector.LstL[0].Payload is List<double>) //если double
                count = (CLstVector.LstL[0].Payload as List<double>).Count; //длинна вектора double
            else if (CLstVector.LstL[0].Payload is List<float>) //если float
                count = (CLstVector.LstL[0].Payload as List<float>).Count; //длинна вектора float            
            //-------разобрать LstLstFloat--------
            for (int n = 0; n < count; n++) {//от 0 до count
                // Each result vector takes element n from every stored item, so the result is
                // transposed against the stored layout: one entry per position, not per item.
                List<float> LstFloat = new List<float>(); //вектор floats                
                foreach (ListNode AL in CLstVector.LstL) { //для всех векторов
                    if (AL.Payload is List<float>) //если float
                        LstFloat.Add((AL.Payload as List<float>)[n]); //добавить очередной float
                    else if (AL.Payload is List<double>) //если double
                        LstFloat.Add(Convert.ToSingle((AL.Payload as List<double>)[n])); //добавить очередной double
                    else if (AL.Payload is List<ushort>) // if ushort
                        LstFloat.Add(Convert.ToSingle((AL.Payload as List<ushort>)[n])); //добавить очередной ushort
                    else if (AL.Payload is List<byte>) //если байтовый
                        LstFloat.Add(Convert.ToSingle((AL.Payload as List<byte>)[n])); //добвить очередной float
                }
                LstLstFloat.Add(LstFloat); //добавить очередной вектор
            }
            return LstLstFloat;
        }
        //----------------------------------- GetCLstVector ------------------------
        public static TreeNode GetCLstVector(string txt, string note, List<List<byte>> LstVectorByte) { //преобразует List<List<byte>> в TreeNode
                                                                                                  //LstVectorByte список векторов байтов для обработки
                                                                                                  //note примечание для возвращаемого TreeNode
                                                                                                  //txt текст для возвращаемого TreeNode
                                                                                                  //--------- проверки ----------		
            TreeNode LstV = new TreeNode() { //формирование возвращаемого списка векторов
                text = txt, //текст
                Kind = "LstV", //класс
                Theme = note, //примечание
            };
            //-------- подготовка векторов ----------
            if (LstVectorByte == null || LstVectorByte.Count == 0 || LstVectorByte[0].Count == 0) //проверка на пустой список
                return LstV;
            // Column count comes from the first row, and every row must be at least that long.
            int count = LstVectorByte[0].Count; //длинна вектора
            // One byte list is created per column, so each stored item holds one column of the
            // input matrix, the layout that GetLstVectorFloat transposes back.
            for (int i = 0; i < count; i++) //для всех векторов
                LstV.LstL.Add(new ListNode() { Payload = new List<byte>() }); //добавить вектор
                                                                  //-------- разбор вектор-матрицы List<List<byte> в массив векторов ListNode*-------
            for (int i = 0; i < LstVectorByte.Count; i++) //для всех рядов матрицы
                for (int j = 0; j < count; j++) //для всех столбцов матрицы
                    (LstV.LstL[j].Payload as List<byte>).Add(LstVectorByte[i][j]); //добавить очередной байт в вектор
            return LstV; //вернуть созданный вектор
        }
        //----------------------------------- GetTypeConfig ------------------------
        public static string GetTypeConfig(string config) { //тип сети config
            // The type is the text before the first ':', for example "FFN" from "FFN:3|s-2|s".
            if (config == null || !config.Contains(":"))
                return null;
            return config.Substring(0, config.IndexOf(':'));
        }
        //----------------------------------- SplitConfig ------------------------
        public static List<string> SplitConfig(string config) { //разбиваем конфигурационную строку нейронной сети на слои
            List<string> LstConfig = new List<string>(); //возвращаемый список конфигурационных строк
            if (config == null) //если config не указан
                return LstConfig;
            if (!config.Contains(":")) //если нет признака нейронной сети FFN:
                return LstConfig;
            // Everything up to and including the first ':' is dropped before splitting.
            StringBuilder s = new StringBuilder(config.Remove(0, config.IndexOf(':') + 1)); //оставляем все после FFN: ил SRN: или RMLP: или CNV:
            // A '-' inside parentheses does not split layers, so a nested config stays within one
            // layer.
            int braenNumber = 0; //вложенность скобок
            int begin = 0; //адрес начала подстроки
            for (int i = 0; i < s.Length; i++) {//все символы строки
                if (s[i] == '(')
                    braenNumber++;
                if (s[i] == ')')
                    braenNumber--;
                if (s[i] == '-' && braenNumber == 0) { //если символ '-' для непарного числа скобок
                    // For example, "FFN:3|s-(a-b)-2" gives "3|s", "(a-b)" and "2".
                    LstConfig.Add(s.ToString(begin, i - begin)); //сформировать подстроку
                    begin = i + 1; //begin адрес первого символа очередной подстроки
                }
            }
            // The text after the last separator is always added, so a config with a ':' always
            // yields at least one entry, possibly empty.
            LstConfig.Add(s.ToString(begin, s.Length - begin));
            return LstConfig; //вернуть список конфигураций слоёв
        }
        //----------------------------------- GetCountConfig ------------------------
        public static int GetCountConfig(string LayerConfig) { //получить количество нейронов в слое
            // '|' takes priority over '/', so in "4|s/L" the count is read as "4".
            string config = null; //строка из цифр до знака '/' и '|' 
            if (LayerConfig != null) {
                if (LayerConfig.Contains("|"))
                    config = LayerConfig.Split('|')[0]; //только для sigmoid
                else if (LayerConfig.Contains("/"))
                    config = LayerConfig.Split('/')[0]; //для всех кроме sigmoid  
                else
                    config = LayerConfig; //если только количество нейронов
            }
            // A null config converts to 0 rather than throwing, but non-digit text does throw.
            return Convert.ToInt32(config); //вернуть количество нейронов
        }
        //----------------------------------- GetLayerConfig ------------------------
        public static string GetLayerConfig(string config, int nlayer) { //получить слой по номеру слоя nlayer
            // An out-of-range layer number throws, and a config without ':' gives an empty list,
            // so every index throws.
            return SplitConfig(config)[nlayer]; //вернуть конфигурационную строку слоя
        }
        //----------------------------------- GetEffectorConfig ------------------------
        public static string GetEffectorLayerConfig(string config) { //получить слой эффекторного слоя
            List<string> lst = SplitConfig(config);
            // The effector layer is always the last entry.
            return lst[lst.Count - 1]; //вернуть конфигурационную строку слоя
        }
        //----------------------------------- GetCountConfig ------------------------
        public static int GetCountConfig(string config, int nlayer) { //получить количество нейронов в слое по конфигурации сети
            string lc = SplitConfig(config)[nlayer]; //конфигурационная строка слоя из конфигурационнной строки сети            
            return GetCountConfig(lc); //вернуть количество нейронов в слое
        }
        //----------------------------------- GetHeadCountConfig ------------------------
        public static int GetReceptorCountConfig(string config) {
            // Layer 0 is the receptor layer.
            return GetCountConfig(SplitConfig(config)[0]); //вернуть конфигурационную строку слоя 0-го рецепторного слоя
        }
        //----------------------------------- GetEffectorCountConfig ------------------------
        public static int GetEffectorCountConfig(string config) {
            List<string> lst = SplitConfig(config);
            return GetCountConfig(lst[lst.Count - 1]); //вернуть конфигурационную строку слоя эффекторного слоя
        }
        //----------------------------------- GetThreshold ------------------------
        public static string GetThresholdConfig(string LayerConfig) { //получить пороговая функция паз номеру слоя со знаются '|' и '/'
            string config = null;
            // Requires a '|' in the layer string; without one, index 1 does not exist and the call
            // throws.
            if (LayerConfig.Contains("/")) //если присутствует '/'
                config = LayerConfig.Split('|')[1].Split('/')[0]; //из строки берём подстроку между '|' и '/'
            else
                config = LayerConfig.Split('|')[1]; //из строки берём подстроку после '|'
            return config; //возвращаем конфигурационую строку слоя    
        }
        //----------------------------------- GetHeadLayer ------------------------
        public static string GetReceptorFormConfig(string config) {
            return GetFormConfig(SplitConfig(config)[0]); //вернуть конфигурационную строку слоя 0-го рецепторного слоя
        }
        //----------------------------------- GetEffectorLayer ------------------------
        public static string GetEffectorFormConfig(string config) {
            List<string> lst = SplitConfig(config);
            return GetFormConfig(lst[lst.Count - 1]); //вернуть конфигурационную строку слоя эффекторного слоя
        }
        //----------------------------------- GetFormConfig ------------------------
        public static string GetFormConfig(string LayerConfig) {
            // Returns null when there is no '/', so layers written only as count|threshold have no
            // form.
            string sform = null; //форма размещения нейронов слоя 
            if (LayerConfig != null)
                if (LayerConfig.Contains("/")) //если нет признака сигмойды
                    sform = LayerConfig.Split('/')[1]; //то из конфигурационной строки слоя выдераем форму размешения нейронов slash эдимничная
            return sform; //вернуть форму размещения нейронов в слое
        }
        //----------------------------------- GetFormConfig ------------------------
        public static string GetFormConfig(string config, int nlayer) {
            return GetFormConfig(GetLayerConfig(config, nlayer));
        }
        //----------------------------------- GetWHDConfig ------------------------
        public static List<int> GetWHDConfig(string config, int nlayer) {
            return GetWHD(GetLayerConfig(config, nlayer));
        }
        //----------------------------------- GetWHD ------------------------
        public static List<int> GetWHD(string par) {//получить ширину, высоту и глубину для слоя 
            List<int> lst = new List<int>(); //возвращаемый список ширина, высота, глубина для слоя
            if (par != null) {
                // Form layers use the text after '/' as the shape, while plain strings are parsed
                // directly as the shape.
                string para = par; //параметры для в сформ
                int count = 0; //количество нейронов
                // '/' is checked before '|', so a layer that has both is treated as a form layer.
                if (par.Contains("/")) { //если form
                    para = GetFormConfig(par); // выделение конфигурационной строки из слоя
                    count = GetCountConfig(par); //получить количество нейронов в слое
                }
                else if (par.Contains("|")) { //если slash
                    // A threshold-only layer is a flat row of count neurons, for example "5|s"
                    // gives 5,1,1.
                    lst.Add(GetCountConfig(par)); //ширина
                    lst.Add(1); //высота
                    lst.Add(1); //глубина
                    return lst;
                }
                // For example, "4x3f2" gives 4, 3, 2.
                if (para.Contains("x") && para.Contains("f")) { //если WxHfD
                    foreach (string s in para.Split('x')) {
                        if (s.Contains("f")) {
                            lst.Add(Convert.ToInt32(s.Split('f')[0]));
                            lst.Add(Convert.ToInt32(s.Split('f')[1]));
                        } else {
                            lst.Add(Convert.ToInt32(s));
                        }
                    }
                } else if (para.Contains("x") && para.Contains("p")) { //если WxHpD
                    foreach (string s in para.Split('x')) {
                        if (s.Contains("p")) {
                            lst.Add(Convert.ToInt32(s.Split('p')[0]));
                            lst.Add(Convert.ToInt32(s.Split('p')[1]));
                        } else {
                            lst.Add(Convert.ToInt32(s));
                        }
                    }
                } else if (para.Contains("x")) { //если WxHxD без f
                    foreach (string s in para.Split('x')) {
                        lst.Add(Convert.ToInt32(s));
                    }
                }
                else if (para == "b")
                    lst.Add(count);
                else if (para == "L")
                    lst.Add(count);
                else if (para == "S") { //S size
                    // A square side is the truncated square root, so count 10 gives 3x3 and loses
                    // neurons.
                    lst.Add((int)Math.Sqrt(count));
                    lst.Add((int)Math.Sqrt(count));
                }
            }
            // Missing dimensions are padded with 1 so the list always has three entries when one
            // or two were parsed.
            if (lst.Count == 2)
                lst.Add(1);
            if (lst.Count == 1) {
                lst.Add(1);
                lst.Add(1);
            }
            return lst;
        }
        #endregion
    }
    /// <summary>
    /// Byte-stream contract whose Position is moved by reads, writes and Skip; lengths and
    /// positions are counted in bytes.
    /// </summary>
    public interface IAMemory {
        long Length { get; } //длинна списка
        long Position { get; set; } //текущее положение в списке
        void Clear();  //очистка Memory
        long WriteByte(byte b); //вставить один байт
        long Write(byte[] ba); //вставить последовательность байтов
        /// <summary>
        /// Writes a zero marker followed by the length, unlike Insert(long), which appends zeros.
        /// </summary>
        long Write(long len); //вставить ноль и длинну
        byte ReadByte(); //чтения байта из текущей позиции
        byte[] Read(long length); //чтения массива байтов
        void Insert(byte[] ba); //дописать последовательность байтов в конце списка
        void Insert(long len);  //дописать последовательность из 0 длинну len в конце списка
        void Delete(long count); //удалить с текущей позиции count байт
        void Skip(long length); //текущую позицию изменить на length
        byte[] ToArray(); //преобразовать список в byte[]
        void Close();//закрыть файл                 
    }
}
