/* Stands in for FN_SERIAL_COM: the serial layer's device-failure callback (fired by the simulated sensor when a port drops). */

typedef void (*failure_cb)(const char *comPort);

static failure_cb failure;

/* DeviceManager.Start registers its DLLDeviceFailureDelegate here (cdecl). */
void SetDeviceFailureMethod(failure_cb fp) { failure = fp; }

/* Called by FN_DEVICE_INTERFACE_LAYER, on its own thread, when the link on comPort is lost. */
void serial_com_port_lost(const char *comPort)
{
	if (failure)
		failure(comPort);
}
