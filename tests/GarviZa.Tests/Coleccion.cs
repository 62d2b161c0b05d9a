using Xunit;

// Las pruebas comparten la configuración y el estado estático de la librería: se ejecutan en orden.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
