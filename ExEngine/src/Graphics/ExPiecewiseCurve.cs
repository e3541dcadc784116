using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine.Helper;

namespace ExEngine.Graphics
{
	
	/// <summary>
	/// Subclasses supply GetPoint and GetTangent. Lengths and parameters here are measured by
	/// sampling GetPoint, with parameters in [0,1].
	/// </summary>
	public abstract class ExPiecewiseCurve
	{
		/// <summary>
		/// 长度相等容错比较值
		/// </summary>
		private const float LengthTolerance = 1e-7f;
		/// <summary>
		/// 参数相等比较容错值
		/// </summary>
		private const float ParamTolerance = 1e-6f;
		/// <summary>
		/// 长度容错除数
		/// </summary>
		private const float ToleranceDivisor = 1e5f;

		protected List<ExControlVertex> controlVertices;
		public int ControlVertexCount
		{
			get { return controlVertices.Count;}
		}

		#region Constructor

		/// <summary>
		/// 默认构造函数
		/// </summary>
		public ExPiecewiseCurve()
		{
			controlVertices = new List<ExControlVertex>();
		}

		/// <summary>
		/// 指定一系列控制点构造分段曲线
		/// </summary>
		/// <param name="controlVertices">控制点列表</param>
		public ExPiecewiseCurve(List<ExControlVertex> controlVertices)
		{
			// The list is stored as given, so later changes made by the caller are seen by the
			// curve.
			this.controlVertices = controlVertices;
		}
		#endregion // Constructor

		#region Find Methods

		/// <summary>
		/// 在分段线性曲线里查找与指定点相等的控制点
		/// </summary>
		/// <param name="point">查找目标</param>
		/// <returns>如果找到返回控制点的索引，否则返回-1</returns>
		private int FindControlPoint(Vector3 point)
		{
			for(int i = 0; i < controlVertices.Count; i++)
			{
				if(ExMathHelper.Equals(controlVertices[i].ControlPoint, point))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// 查找曲线上的控制点的索引
		/// </summary>
		/// <param name="tangentVector">控制点的切向量</param>
		/// <returns>如果存在返回其在分段线性曲线中的索引，否则返回-1</returns>
		private int FindTangentVector(Vector3 tangentVector)
		{
			for(int i = 0; i < controlVertices.Count; i++)
				if(ExMathHelper.Equals(controlVertices[i].TangentVector, tangentVector))
					return i;
			return -1;
		}
		#endregion // Find Methods

		#region Calculate Methods

		/// <summary>
		/// 计算两点之间的曲线长度
		/// </summary>
		/// <remarks>
		/// 该算法使用二分逼近的方法递归计算两个参数之间的曲线长度。
		/// 如果划分后两段之和与当前长度之差在LengthTolerance之内，
		/// 则停止划分并返回当前长度。精度可以通过调节LengthTolerance
		/// 常量来调整。
		/// </remarks>
		/// <param name="t1">起点参数</param>
		/// <param name="t2">终点参数</param>
		/// <param name="p1">起点</param>
		/// <param name="p2">终点</param>
		/// <param name="segLength">当前长度</param>
		/// <returns>区间(t1,t2)里的长度</returns>
		private float ComputeLength(float t1, float t2,
			Vector3 p1, Vector3 p2, float segLength)
		{
			// 如果两个参数足够接近，则返回长度为0
			if(t2 - t1 < ParamTolerance)
				return 0.0f;

			// 划分1个点
			float tMid = (t1 + t2)*0.5f;
			// Subdivision stops once the two half-chords add up to the chord. On a straight piece
			// this happens at once: halves of 1 and 1 match a chord of 2.
			Vector3 pMid = GetPoint(tMid);

			// 拼凑每个线段的长度
			float leftLength = (p1 - pMid).Length();
			float rightLength = (pMid - p2).Length();

			// 如果要求的长度足够小区，则返回当前长度
			if( (leftLength + rightLength - segLength) < LengthTolerance )
				return segLength;

			// 递归计算左右长度
			return ComputeLength(t1, tMid, p1, pMid, leftLength) +
				ComputeLength(tMid, t2, pMid, p2, rightLength);
		}

		/// <summary>
		/// 在参数t1和t2之间查找距离起点为targetLength的参数，精度可以根据LengthTolerance调整
		/// </summary>
		/// <param name="targetLength">目标长度</param>
		/// <param name="parametricValue">参数值</param>
		/// <param name="t1">起点参数</param>
		/// <param name="t2">终点参数</param>
		/// <param name="p1">起点</param>
		/// <param name="p2">终点</param>
		/// <param name="segmentLength">对应长度</param>
		/// <returns>是否成功，如果p1和p2是最接近的目标则无法找到更好的值则返回false</returns>
		private bool FindLength(float targetLength, ref float parametricValue,
			float t1, float t2, Vector3 p1, Vector3 p2, float segmentLength)
		{
			// 如果目标长度小于ParamTolerance，则返回左
			if(targetLength < ParamTolerance)
			{
				// A remaining distance near zero resolves to the start of this piece.
				parametricValue = t1;
				return true;
			}
			float tMid = (t1 + t2)*0.5f;
			Vector3 pMid = GetPoint(tMid);
			
			// 计算两段的长度
			float leftLength = (p1 - pMid).Length();
			float rightLength = (pMid - p2).Length();

			// 如果划分的线段足够小，则利用线性计算的方法查找参数
			if( (leftLength + rightLength - segmentLength) < LengthTolerance )
			{
				// The piece is close enough to straight that a search on the chord from p1 gives
				// the parameter.
				return FindLinearT(targetLength, ref parametricValue, t1, t2, p1, p2);
			}

			// 否则如果当前有解，则返回true；
			if(FindLength(targetLength, ref parametricValue, t1, tMid, p1, pMid, leftLength))
				return true;

			// 否则如果剩余距离在当前曲线中，则返回true
			if(FindLength(targetLength - leftLength, ref parametricValue, tMid, t2, pMid, p2, rightLength))
				return true;

			// 否则继续让线段长度保持一致
			segmentLength = leftLength + rightLength;
			
			// False means the target lies beyond this piece, so the caller continues with the next
			// piece and a reduced distance.
			return false;
		}

		/// <summary>
		/// 计算合适的曲率和T
		/// </summary>
		/// <param name="targetLength">目标</param>
		/// <param name="parametricValue">参数</param>
		/// <param name="t1">起点参数</param>
		/// <param name="t2">终点参数</param>
		/// <param name="p1">起点</param>
		/// <param name="p2">终点</param>
		/// <returns>是否成功，如果p1和p2是最接近的目标则无法找到更好的值则返回false</returns>
		private bool FindLinearT(float targetLength, ref float parametricValue,
			float t1, float t2, Vector3 p1, Vector3 p2)
		{
			// 计算合适的容错
			float tolerance = (p1 - p2).Length() / ToleranceDivisor;
			// Both tolerances are relative. For example, a chord of 2 gives a length tolerance of
			// 2e-5, and t1=0.2 with t2=0.4 gives a parameter tolerance of 6e-6.
			float tTol = (t1 + t2)/ToleranceDivisor;
		
			// 如果目标长度超出该段，则无法在该段中找到结果
			if(targetLength > (p1 - p2).Length())
				return false;

			// 从两个控制点出发
			float tUp = t1;
			float tDown = t2;

			// Each pass halves the interval [tUp, tDown].
			while(true)
			{
				// 得到目标参数
				float tMid = (tUp + tDown) * 0.5f;
				// 得到接下来的点
				Vector3 pMid = GetPoint(tMid);
				// Distance is measured straight from p1, which is valid only because the piece was
				// found to be near straight.
				float length = (pMid - p1).Length();

				// 如果目标和当前值在容错里则返回结果
				if(System.Math.Abs(length - targetLength) < tolerance)
				{
					parametricValue = tMid;
					return true;
				}
				// 如果参数距离足够近则返回当前结果
				else if(tDown - tUp < tTol)
				{
					parametricValue = tMid;
					return true;
				}
				// 否则继续逼近目标值
				else if(length > targetLength)
					tDown = tMid;
				else
					tUp = tMid;
			}
		}
		#endregion // Calculate Methods

		#region GetAndRemove Methods

		/// <summary>
		/// 取得指定下标的控制点
		/// </summary>
		/// <param name="index">控制点下标，应在 0 到 hermiteVertCount - 1 之间</param>
		/// <returns>如果找到则返回控制点</returns>
		public Vector3 GetControlPt(int index)
		{
			// An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
			return controlVertices[index].ControlPoint;
		}
		/// <summary>
		/// 获得指定下标的切向量
		/// </summary>
		/// <param name="index">切向量下标，应在 0 到 hermiteVertCount - 1 之间</param>
		/// <returns>如果找到则返回切向量</returns>
		public Vector3 GetTangentVector(int index)
		{
			return controlVertices[index].TangentVector;
		}
		/// <summary>
		/// 移出制定的控制点
		/// </summary>
		/// <param name="point">控制点</param>
		/// <returns>制定点是否被移出</returns>
		public virtual bool RemoveControlPt(Vector3 point)
		{
			// Only the first point that matches under ExMathHelper.Equals is removed.
			int targetIndex = FindControlPoint(point);
			if(targetIndex >= 0)
			{
				controlVertices.RemoveAt(targetIndex);
				return true;
			}
			return false;
		}

		/// <summary>
		/// 移出制定索引的控制点
		/// </summary>
		/// <param name="index">下标</param>
		public virtual void RemoveControlPtAt(int index)
		{
			controlVertices.RemoveAt(index);
		}

		/// <summary>
		/// 清空全部控制点
		/// </summary>
		public virtual void ClearControlPt()
		{
			controlVertices.Clear();
		}
		#endregion // GetAndRemove Methods

		#region Find Value

		/// <summary>
		/// 计算整个曲线的长度
		/// </summary>
		/// <example>可以通过调整<see cref="LengthTolerance"/>常量以调整精度</example>
		/// <returns>曲线的长度</returns>
		public virtual float CalculateLength()
		{
			// 缺省情况下计算整个曲线
			return CalculateLength(0f, 1f);
		}
		
		/// <summary>
		/// 计算整个曲线上两个参数之间的长度[0,1]
		/// </summary>
		/// <param name="from">起点</param>
		/// <param name="to">终点</param>
		/// <returns>长度</returns>
		public virtual float CalculateLength(float from, float to)
		{
			// 利用动态规划计算两段之间的距离其精度可以调节LengthTolerance常量
			return CalculateLength(from, to, controlVertices.Count + 1);
		}

		/// <summary>
		/// 计算曲线上两点之间的长度
		/// </summary>
		/// <remarks>
		/// 该方法将会在一定的精度上计算两个参数之间的长度，
		/// 精度可以通过调节LengthTolerance常量来调节
		/// 
		/// 该算法允许你将曲线分成segmentCount个点来进行距离的计算
		/// 然后再用动态规划的方法在合适的距离上停止计算
		/// </remarks>
		/// <param name="from">起点</param>
		/// <param name="to">终点</param>
		/// <param name="segmentCount">划分的段数，改数值越高越准确，但造成的消耗显著增加
		/// 所以不应该将数值设置的很大，你可以先检查curve的ControlVertexCount
		/// 如果控制点的数量是小于5的，curve被明显的分离了，所以你可以通过提高段数
		/// 来提高结果的精度
		/// </param>
		/// <returns>长度</returns>
		public virtual float CalculateLength(float from, float to, int segmentCount)
		{
			// 如果from大于to，则交换两者
			float swap;
			// The bounds are swapped so the result is the same, and non-negative, whichever order
			// they are given in.
			if (from > to)
			{
				swap = from;
				from = to;
				to = swap;
			}

			// 将曲线划分为segmentCount段，返回每段的长度
			float range = to - from;

			// LastT 从 from算起
			float lastT = from;
			// The default segment count is the control vertex count plus 1. For example, 3
			// vertices give 4 segments.
			Vector3 lastPos = GetPoint(lastT);

			// 在计算的距离中
			float totalLength = 0;
			// 创建sectionCount段
			for (int i = 1; i <= segmentCount; i++)
			{
				// 计算控制点之间可能的距离
				float t1 = lastT;
				Vector3 p1 = lastPos;

				// 计算每1段的参数
				lastT = from + (float) i/segmentCount* range;
				// Sample points are evenly spaced. With from=0, to=1 and 4 segments they are 0.25,
				// 0.5, 0.75 and 1.
				lastPos = GetPoint(lastT);

				// 计算到达该点之间的长度
				totalLength += ComputeLength(t1, lastT, p1, lastPos, (p1 - lastPos).Length());
			}

			// 返回总长度
			return totalLength;
		}
		
		/// <summary>
		/// 根据参数和距离计算参数（曲线里面的点到一个不是点在曲线上的参数的距离）
		/// </summary>
		/// <param name="startT">起点参数</param>
		/// <param name="distance">该参数对应的距离</param>
		/// <returns>在曲线上的指定参数</returns>
		public virtual float GetParametricValue(float startT, float distance)
		{
			// 采样步骤
			int steps = (int)((1 - startT) * controlVertices.Count) + 1;

			// 设置起始值
			float lastT = startT;
			// The walk runs from startT toward 1, one sampled step at a time.
			Vector3 lastPos = GetPoint(lastT);

			// This holds the curve lengths of the steps already passed, so each step searches for
			// the distance that remains.
			float length = 0;
			// If no step contains the distance, the loop ends and the end of the curve, 1, is
			// returned.
			for (int i = 1; i <= steps; i++)
			{
				float t1 = lastT;
				Vector3 p1 = lastPos;

				// For example, startT 0.5 with 3 steps samples 0.667, 0.833 and 1.
				lastT = startT + (1 - startT) * i / steps;
				lastPos = GetPoint(lastT);

				// 计算当前点和前方点之间的差距
				float step = (p1 - lastPos).Length();

				// 给新的参数赋值
				float t = float.NaN;

				// 如果该参数找到，则返回。否则，采用逼近的方法查找
				if (FindLength(distance - length, ref t, t1, lastT, p1, lastPos, step))
					return t;

				// 再次取值
				length += ComputeLength(t1, lastT, p1, lastPos, step);
			}

			// 如果发生意料之外的情况，可能会返回相同的T 推荐检查派生类的GetPoint方法
			// 并适当增加采样步骤。
			return 1;
		}
		#endregion // FindValue

		#region virtual Point Control Method
		
		/// <summary>
		/// 获取参数为t处的控制点位置，指定的参数必须在曲线上有定义。
		/// </summary>
		/// <param name="t">参数</param>
		/// <returns>控制点</returns>
		public abstract Vector3 GetPoint(float t);

		/// <summary>
		/// 获取参数为t处的切向量，指定的参数必须在曲线上有定义。
		/// </summary>
		/// <param name="t">参数</param>
		/// <returns>切向量</returns>
		public abstract Vector3 GetTangent(float t);
		#endregion // Point Control Method
	}
}
