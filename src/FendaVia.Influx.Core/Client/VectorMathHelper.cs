/*
 * Fits a line to 2D points by least-squares sums in one pass, then a second pass against the mean
 * of Y measures fit quality. The public overload converts each ClientVector2DDataSample to a
 * Vector2D and returns a LinearRegression of zeros for null or empty input. ComputeActiveArea
 * reuses the fit and returns its Slope divided by 10.
 */
using FendaVia.Influx.DataSources;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Linq;

namespace FendaVia.Influx.Client;

public static class VectorMathHelper
{
    public static LinearRegression ComputeLinearRegression(ClientVector2DDataSample[] clientVectors)
    {
        var result = new LinearRegression(0, 0, 0);

        if (clientVectors != null && clientVectors.Any())
        {
            result = ComputeLinearRegression(clientVectors.Select(s => new Vector2D(s.Vector2D)).ToArray());
        }

        return result;
    }

    private static LinearRegression ComputeLinearRegression(Vector2D[] vectors)
    {
        double sumX = 0.0, sumY = 0.0;
        double sumX2 = 0.0, sumY2 = 0.0, sumXY = 0.0;    // Variables utilisés dans les calculs

        int length;
        length = vectors.Length;

        double minX = double.MaxValue, maxX = double.MinValue;
        for (int id = 0; id < length; id++)
        {
            double x = vectors[id].X;
            double y = vectors[id].Y;

            sumX += x;
            sumY += y;
            sumX2 += x * x;
            sumY2 += y * y;
            sumXY += x * y;

            if (x > maxX) maxX = x;
            if (x < minX) minX = x;
        }

        // Example: for (0,1), (1,3) and (2,5) the sums are 3, 9, 5 and 13, so denominator = 3·5 −
        // 9 = 6, Slope = (45 − 39)/6 = 1 and Intercept = (39 − 27)/6 = 2. A zero denominator, as
        // with a single point or equal X values, leaves both at 0.
        double denominator = length * sumX2 - sumX * sumX;
        double slope = 0.0; double intercept = 0.0;          // Coefficients de la droite (A1 et A0 dans le document)
        if (denominator != 0)
        {
            slope = (sumY * sumX2 - sumX * sumXY) / (denominator);
            intercept = (length * sumXY - sumX * sumY) / (denominator);
        }

        double meanY = sumY / length;                                  // Valeur moyenne de Y
        double SST = 0.0; double SSE = 0.0;
        for (var id = 0; id < length; id++)      // Calcul des SST et des SSE
            {
            double x = vectors[id].X;
            double y = vectors[id].Y;

            SST += (y - meanY) * (y - meanY);
            SSE += (y - (x * intercept + slope)) * (y - (x * intercept + slope));
        }

        // Calcul du R2.
        double r2 = SST == 0 || SSE == 0 ? 0 : 1 - SSE / SST;
        // The fitted values are x·Intercept + Slope, and R2 is 0 when SST or SSE is zero, so the
        // example above gives SSE 0 and R2 0. The trend's upper end uses Math.Ceiling of the
        // largest X.
        double[] trendMin = [minX, minX * intercept + slope];
        double[] trendMax = [Math.Ceiling(maxX), Math.Ceiling(maxX) * intercept + slope];
        var linearRegression = new LinearRegression(slope, intercept, r2);
        linearRegression.Trend = [trendMin, trendMax];
        return linearRegression;
    }

    public static double ComputeActiveArea(Vector2D[] vectors)
    {
        var linearRegression = ComputeLinearRegression(vectors);
        return linearRegression.Slope / 10;
    }
}
