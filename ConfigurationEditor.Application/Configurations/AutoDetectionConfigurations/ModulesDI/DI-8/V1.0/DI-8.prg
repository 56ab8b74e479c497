Sample program file of the DI-8 catalogue entry. The CsDev library converts a device program
file to its configuration; without the library the simulated wrapper answers with its own template.
