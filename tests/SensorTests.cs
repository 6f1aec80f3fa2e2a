/*
 * Covers Sensor's running current, minimum and maximum readings, and the semicolon-separated CSV
 * that LeitorSensores builds.
 */
using Xunit;

namespace SelviTec.Testes
{
    public class SensorTests
    {
        [Fact]
        public void SensorGuardaMinimoEMaximoAteZerar()
        {
            // From 40, readings of 70 then null show "—" as current but keep 40 as the minimum and
            // 70 as the maximum, formatted N1 plus a space and the unit.
            var sensor = new Sensor(new AmostraSensor("Processador", "Uso total", 40, "%"));
            sensor.Atualizar(70);
            sensor.Atualizar(null);
            Assert.Equal("—", sensor.Atual);
            Assert.Equal(40.ToString("N1") + " %", sensor.Minimo);
            Assert.Equal(70.ToString("N1") + " %", sensor.Maximo);
            sensor.Atualizar(55);
            // After Zerar, minimum and maximum both collapse to the currently displayed value.
            sensor.Zerar();
            Assert.Equal(sensor.Atual, sensor.Minimo);
            Assert.Equal(sensor.Atual, sensor.Maximo);
        }

        [Fact]
        public void CsvEscapaAspas()
        {
            // A name with quotes is written inside a quoted field with each quote doubled, and a
            // null value appears as "—".
            var csv = LeitorSensores.Csv(new[] { new Sensor(new AmostraSensor("Disco \"C\"", "Leitura", null, "MiB/s")) });
            Assert.Contains(";\"Disco \"\"C\"\"\";\"Leitura\";\"—\";", csv);
        }
    }
}
